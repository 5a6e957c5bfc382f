/*
 * Keeps a static registry of poster GameObjects, each with a registration-order index and an
 * unlockable ID, and builds invisible, network-spawned copies of the game's
 * ClassicPaintingContainer prefab for the first four of them. RegisterPoster fills the registry.
 * CreateShells runs only on the server: it finds the prefab, instantiates one shell per poster,
 * and has ConfigureShell write the unlockable ID, wall placement flags and a BoxCollider sized
 * through PosterConfig, attaching a hidden PosterVisual child that holds a winding-flipped copy of
 * the poster mesh, before the shell is spawned. The shell's renderers are all disabled, and
 * SyncPosterToShell or SyncPosterToTransform move the registered poster onto its shell, while
 * ApplyConfigToShell and ApplyTiltToShell reapply size and tilt after live config changes.
 * ClearPosters destroys the shells and empties the registry, and LogBuildModeState,
 * TestShellRaycast and LogTestShellTransform only write diagnostics to the log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;

namespace moveposters
{
    /// <summary>
    /// All state lives in the static Entries list, so every caller shares one registry that lasts
    /// until ClearPosters; public methods take the zero-based index from registration, while log
    /// messages print index + 1.
    /// </summary>
    internal static class PosterFeature
    {
        /// <summary>
        /// Per-poster record. Index is fixed at construction and always equals the entry's position
        /// in Entries, because entries are only appended and are removed only all at once by
        /// ClearPosters; the index-based accessors read Entries[index] and rely on that.
        /// </summary>
        private sealed class PosterEntry
        {
            public GameObject Poster { get; }

            public int Index { get; }

            /// <summary>
            /// Set by CreateShell after configuration succeeds, or by SetShell; CreateShells never
            /// sets it for posters past the first four, nor on a client.
            /// </summary>
            public GameObject? Shell { get; set; }

            /// <summary>
            /// The hidden child built by CreatePosterVisual. Its MeshFilter holds a mesh copy made
            /// by this class, which ClearPosters and the NetworkObject failure path in CreateShell
            /// destroy explicitly.
            /// </summary>
            public GameObject? PosterVisual { get; set; }

            /// <summary>
            /// -1 means no ID, and CreateShell and ConfigureShell refuse to build a shell while the
            /// value is negative; RegisterPoster replaces the default straight away with
            /// PosterUnlockables.GetId.
            /// </summary>
            public int UnlockableId { get; set; } = -1;

            /// <summary>
            /// The poster's own Euler angles when its shell was configured. Tilt is added to their
            /// X and Z, at setup and on every live change.
            /// </summary>
            public Vector3 PosterEuler { get; set; }

            public PosterEntry(GameObject poster, int index)
            {
                Poster = poster;
                Index = index;
            }
        }

        /// <summary>
        /// Registration order defines each poster's index; the list is never reordered.
        /// </summary>
        private static readonly List<PosterEntry> Entries = new List<PosterEntry>();

        /// <summary>
        /// Builds a new list on each read, so callers cannot change the registry through it.
        /// Entries whose poster was destroyed are left out, because Unity's overloaded != treats a
        /// destroyed GameObject as null, so once any poster is destroyed a position in this list
        /// can differ from that poster's index.
        /// </summary>
        public static IReadOnlyList<GameObject> AllPosters
        {
            get
            {
                List<GameObject> posters = new List<GameObject>(Entries.Count);

                foreach (PosterEntry entry in Entries)
                {
                    if (entry.Poster != null)
                    {
                        posters.Add(entry.Poster);
                    }
                }

                return posters;
            }
        }

        /// <summary>
        /// Adds a poster once: null and already-registered objects, compared by reference, are
        /// ignored. The new index is the current count, so the first poster gets 0 and the second
        /// 1, and the unlockable ID comes from PosterUnlockables.GetId for that index.
        /// </summary>
        public static void RegisterPoster(GameObject poster)
        {
            if (poster == null)
            {
                return;
            }

            foreach (PosterEntry entry in Entries)
            {
                if (entry.Poster == poster)
                {
                    return;
                }
            }

            int posterIndex = Entries.Count;

            PosterEntry posterEntry = new PosterEntry(
                poster,
                posterIndex
            );

            // The entry is added before the diagnostics run, because LogPosterDiagnostics looks
            // the poster up again through GetPosterIndex to log its configured size.
            Entries.Add(posterEntry);

            int unlockableId = PosterUnlockables.GetId(posterIndex);

            posterEntry.UnlockableId = unlockableId;

            Plugin.LogInfo(
                $"Poster {posterIndex} assigned unlockable ID {unlockableId}"
            );

            Plugin.LogInfo(
                $"Registered poster: {poster.name} (index={posterIndex})"
            );

            LogPosterDiagnostics(poster);
        }

        /// <summary>
        /// Linear search by reference; returns -1 for a null or unregistered poster.
        /// </summary>
        public static int GetPosterIndex(GameObject poster)
        {
            if (poster == null)
            {
                return -1;
            }

            foreach (PosterEntry entry in Entries)
            {
                if (entry.Poster == poster)
                {
                    return entry.Index;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns null for an out-of-range index, and also for a registered poster that has since
        /// been destroyed.
        /// </summary>
        public static GameObject? GetPoster(int index)
        {
            if (index < 0 || index >= Entries.Count)
            {
                return null;
            }

            return Entries[index].Poster;
        }

        public static int GetUnlockableId(int index)
        {
            if (index < 0 || index >= Entries.Count)
            {
                return -1;
            }

            return Entries[index].UnlockableId;
        }

        /// <summary>
        /// Changes only the registry entry. A shell that ConfigureShell has already set up keeps
        /// the ID written into its PlaceableShipObject, so this must run before CreateShells to
        /// affect placement.
        /// </summary>
        public static void SetUnlockableId(int index, int unlockableId)
        {
            if (index < 0 || index >= Entries.Count)
            {
                Plugin.LogWarning(
                    "Cannot assign unlockable ID. " +
                    $"Invalid poster index: {index}"
                );

                return;
            }

            Entries[index].UnlockableId = unlockableId;

            Plugin.LogInfo(
                $"Poster {index} assigned synthetic unlockable ID " +
                $"{unlockableId}"
            );
        }

        public static GameObject? GetShell(int index)
        {
            if (index < 0 || index >= Entries.Count)
            {
                return null;
            }

            return Entries[index].Shell;
        }

        /// <summary>
        /// Replaces the stored shell without destroying any previous one and without configuring
        /// the new object. The shell must not be null, as its name is read for the log.
        /// </summary>
        public static void SetShell(int index, GameObject shell)
        {
            if (index < 0 || index >= Entries.Count)
            {
                Plugin.LogWarning(
                    "Cannot assign shell. Invalid poster index: " +
                    $"{index}"
                );

                return;
            }

            Entries[index].Shell = shell;

            Plugin.LogInfo(
                $"Poster {index} assigned shell: {shell.name}"
            );
        }

        /// <summary>
        /// Returns the index of the first entry with a matching ID, or -1. Because -1 is also the
        /// unset value, passing -1 can match an entry whose ID was never assigned.
        /// </summary>
        public static int GetPosterIndexByUnlockableId(int unlockableId)
        {
            foreach (PosterEntry entry in Entries)
            {
                if (entry.UnlockableId == unlockableId)
                {
                    return entry.Index;
                }
            }

            return -1;
        }

        /// <summary>
        /// Moves the registered poster to a given world pose; ApplyTiltToShell uses it so the
        /// poster follows the re-rotated shell. Out-of-range indices and destroyed posters are
        /// ignored silently.
        /// </summary>
        public static void SyncPosterToTransform(
            int index,
            Vector3 position,
            Quaternion rotation
        )
        {
            if (index < 0 || index >= Entries.Count)
            {
                return;
            }

            GameObject? poster = Entries[index].Poster;

            if (poster == null)
            {
                return;
            }

            poster.transform.SetPositionAndRotation(position, rotation);
        }

        /// <summary>
        /// Copies the shell's world position and rotation onto the poster, so the registered poster
        /// follows wherever its shell has been put. It does nothing until the shell exists.
        /// </summary>
        public static void SyncPosterToShell(int index)
        {
            if (index < 0 || index >= Entries.Count)
            {
                return;
            }

            PosterEntry entry = Entries[index];

            if (entry.Poster == null || entry.Shell == null)
            {
                return;
            }

            entry.Poster.transform.SetPositionAndRotation(
                entry.Shell.transform.position,
                entry.Shell.transform.rotation
            );
        }

        /// <summary>
        /// Stops early when nothing is registered, when there is no NetworkManager or it is not the
        /// server, or when the prefab cannot be found; otherwise it calls CreateShell for indices 0
        /// up to at most 3. With six registered posters, posterCount is Mathf.Min(4, 6) = 4, and
        /// posters 4 and 5 get no shell.
        /// </summary>
        public static void CreateShells()
        {
            if (Entries.Count == 0)
            {
                Plugin.LogWarning("Cannot create poster shells: no posters registered.");
                return;
            }

            // A missing NetworkManager is handled like a client, so no shells are created outside
            // a networked session.
            if (NetworkManager.Singleton == null || !NetworkManager.Singleton.IsServer)
            {
                Plugin.LogInfo(
                    "Skipping poster shell creation on client. "
                    + "Shells are created by the host/server."
                );

                return;
            }

            // Looked up once per call, and the same prefab is shared by every shell created in the
            // loop below.
            GameObject? classicPaintingPrefab = FindClassicPaintingPrefab();

            if (classicPaintingPrefab == null)
            {
                Plugin.LogError("Could not find ClassicPaintingContainer prefab.");
                return;
            }

            int posterCount = Mathf.Min(4, Entries.Count);

            Plugin.LogInfo(
                "Creating vanilla-build-mode shells for " +
                $"{posterCount} posters..."
            );

            for (int index = 0; index < posterCount; index++)
            {
                CreateShell(index, classicPaintingPrefab);
            }

            Plugin.LogInfo(
                "Finished creating poster shells. " +
                $"Created {posterCount} independent shells."
            );
        }

        /// <summary>
        /// Builds one shell, skipping posters that are gone, already have a shell or have a
        /// negative unlockable ID, so a second CreateShells call leaves existing shells alone. The
        /// copy is fully configured before it is spawned, so the spawned object already carries its
        /// unlockable ID, collider and visual.
        /// </summary>
        private static void CreateShell(
            int index,
            GameObject classicPaintingPrefab
        )
        {
            if (index < 0 || index >= Entries.Count)
            {
                Plugin.LogWarning(
                    "Cannot create poster shell: " +
                    $"invalid poster index {index}."
                );

                return;
            }

            PosterEntry entry = Entries[index];

            GameObject? poster = entry.Poster;

            if (poster == null)
            {
                Plugin.LogWarning(
                    "Cannot create shell: " +
                    $"Poster {index + 1} is null."
                );

                return;
            }

            if (entry.Shell != null)
            {
                Plugin.LogInfo(
                    $"Poster {index + 1} shell already exists."
                );

                return;
            }

            int unlockableId = entry.UnlockableId;

            if (unlockableId < 0)
            {
                Plugin.LogWarning(
                    $"Cannot create shell: Poster {index + 1} " +
                    "has no unlockable ID."
                );

                return;
            }

            Plugin.LogInfo(
                "Creating ClassicPaintingContainer shell for " +
                $"Poster {index + 1} " +
                $"(unlockable ID {unlockableId})..."
            );

            GameObject shell =
                UnityEngine.Object.Instantiate(classicPaintingPrefab);

            // Uses the one-based number, so index 0 gives MovePosters_Poster1_Shell.
            shell.name = $"MovePosters_Poster{index + 1}_Shell";

            bool configured = ConfigureShell(
                index,
                shell,
                poster
            );

            // On failure the copy is destroyed and entry.Shell is never set, so a later
            // CreateShells call tries this poster again.
            if (!configured)
            {
                UnityEngine.Object.Destroy(shell);

                return;
            }

            entry.Shell = shell;

            // FindClassicPaintingPrefab only accepts objects with a NetworkObject on the root, and
            // the copy carries the same components.
            NetworkObject? networkObject =
                shell.GetComponent<NetworkObject>();

            if (networkObject == null)
            {
                Plugin.LogError(
                    $"Poster {index + 1} shell has no NetworkObject."
                );

                // Both fields are reset because PosterVisual was set during configuration and is a
                // child of the shell being destroyed. Its flipped mesh copy is not destroyed with
                // the GameObject, so it is destroyed first.
                UnityEngine.Object.Destroy(
                    entry.PosterVisual.GetComponent<MeshFilter>().sharedMesh
                );
                UnityEngine.Object.Destroy(shell);

                entry.Shell = null;
                entry.PosterVisual = null;

                return;
            }

            // Spawn is called only for a copy that is not yet spawned; destroyWithScene: false
            // keeps Netcode from destroying the shell when the scene unloads.
            if (!networkObject.IsSpawned)
            {
                networkObject.Spawn(destroyWithScene: false);

                Plugin.LogInfo(
                    $"Spawned Poster {index + 1} shell as " +
                    "network object. " +
                    $"NetworkObjectId={networkObject.NetworkObjectId}"
                );
            }

            Plugin.LogInfo(
                $"Created Poster {index + 1} vanilla-build-mode shell " +
                $"with unlockable ID {unlockableId}."
            );
        }

        /// <summary>
        /// Turns a fresh prefab copy into a placeable poster proxy and returns false at the first
        /// missing piece, leaving the copy's cleanup to CreateShell. The steps run in order:
        /// checks, the unlockable ID and placement flags, hiding the prefab's meshes, adding the
        /// visual, sizing the collider from the visual's mesh bounds, then placing the shell at the
        /// poster with tilt. Collider size and visual scale come from PosterConfig, and only the
        /// placement collider stays enabled.
        /// </summary>
        private static bool ConfigureShell(
            int index,
            GameObject shell,
            GameObject poster
        )
        {
            if (shell == null || poster == null)
            {
                return false;
            }

            if (index < 0 || index >= Entries.Count)
            {
                Plugin.LogWarning(
                    "Cannot configure poster shell: " +
                    $"invalid index {index}"
                );

                return false;
            }

            int unlockableId = Entries[index].UnlockableId;

            if (unlockableId < 0)
            {
                Plugin.LogWarning(
                    $"Cannot configure Poster {index + 1} shell: " +
                    "no unlockable ID."
                );

                return false;
            }

            // AutoParentToShip is switched off before the copy is activated, and nothing in this
            // class enables it again.
            AutoParentToShip? autoParent =
                shell.GetComponent<AutoParentToShip>();

            if (autoParent != null)
            {
                autoParent.enabled = false;

                Plugin.LogInfo(
                    "Disabled AutoParentToShip while configuring " +
                    $"Poster {index + 1} shell."
                );
            }

            // Activation comes before the lookup below, because GetComponentInChildren without
            // includeInactive only returns components on active objects, and the copy takes the
            // active state of the object found by the prefab search.
            shell.SetActive(true);

            PlaceableShipObject? placeableShipObject =
                shell.GetComponentInChildren<PlaceableShipObject>();

            if (placeableShipObject == null)
            {
                Plugin.LogError(
                    $"Poster {index + 1} shell has no " +
                    "PlaceableShipObject."
                );

                return false;
            }

            placeableShipObject.unlockableID = unlockableId;

            placeableShipObject.AllowPlacementOnWalls = true;
            placeableShipObject.AllowPlacementOnCounters = true;

            placeableShipObject.overrideWallOffset = true;
            placeableShipObject.wallOffset = 0.01f;

            // Only a BoxCollider can be resized below, so any other type of placement collider
            // fails configuration.
            BoxCollider? placementCollider =
                placeableShipObject.placeObjectCollider as BoxCollider;

            if (placementCollider == null)
            {
                Plugin.LogError(
                    $"Poster {index + 1} shell " +
                    "PlaceableShipObject has no BoxCollider " +
                    "placement collider."
                );

                return false;
            }

            // Disable all visible renderers of the source prefab.
            MeshRenderer[] sourceRenderers =
                shell.GetComponentsInChildren<MeshRenderer>(true);

            // The includeInactive argument of true means renderers on inactive children are
            // disabled as well.
            foreach (MeshRenderer sourceRenderer in sourceRenderers)
            {
                sourceRenderer.enabled = false;
            }

            // The visual is created after that loop, so its renderer is not touched by it;
            // CreatePosterVisual keeps that renderer disabled on its own.
            GameObject? posterVisual =
                CreatePosterVisual(shell, poster);

            if (posterVisual == null)
            {
                Plugin.LogError(
                    $"Could not create Poster {index + 1} visual."
                );

                return false;
            }

            // Stored as soon as it exists, before the remaining checks, so cleanup code can reach
            // its mesh copy.
            Entries[index].PosterVisual = posterVisual;

            MeshFilter? visualMeshFilter =
                posterVisual.GetComponent<MeshFilter>();

            if (visualMeshFilter == null ||
                visualMeshFilter.sharedMesh == null)
            {
                Plugin.LogError(
                    $"Poster {index + 1} visual has no usable MeshFilter."
                );

                return false;
            }

            // Placement is pointed at the hidden visual's mesh and transform instead of the
            // prefab's own meshes.
            placeableShipObject.mainMesh = visualMeshFilter;
            placeableShipObject.mainTransform = posterVisual.transform;

            // Collider belongs to shell.
            placementCollider.transform.localPosition = Vector3.zero;
            placementCollider.transform.localRotation = Quaternion.identity;

            Vector3 visualBoundsSize =
                visualMeshFilter.sharedMesh.bounds.size;

            Vector3 visualBoundsCenter =
                visualMeshFilter.sharedMesh.bounds.center;

            // Each side of the bounds is clamped to at least 0.05, and the depth is fixed at 0.01
            // before PosterConfig.GetShellSize receives it. A flat quad with bounds size (1.2,
            // 0.8, 0) is passed as (1.2, 0.8, 0.01), and a degenerate size of (0.02, 0, 0) becomes
            // (0.05, 0.05, 0.01).
            Vector3 shellSize = PosterConfig.GetShellSize(
                index,
                new Vector3(
                    Mathf.Max(visualBoundsSize.x, 0.05f),
                    Mathf.Max(visualBoundsSize.y, 0.05f),
                    0.01f
                )
            );

            // The scale is computed from the unclamped bounds size, unlike the collider size
            // above.
            Vector3 visualScale =
                PosterConfig.GetShellVisualScale(
                    index,
                    visualBoundsSize
                );

            posterVisual.transform.localScale = visualScale;

            // With bounds center (0, 0.5, 0) and visual scale (2, 2, 1), the collider center
            // becomes (0, 1, 0). This lines up with the drawn mesh only because the visual sits at
            // the shell's origin with no local rotation, which is reasserted further down.
            Vector3 localBoundsCenter =
                Vector3.Scale(
                    visualBoundsCenter,
                    visualScale
                );

            placementCollider.size = shellSize;

            // Scale bounds.center into shell local space.
            // Tilt is not applied here.
            placementCollider.center = localBoundsCenter;

            // NameToLayer returns -1 for an unknown layer name, and in that case the fixed layer
            // 26 is used.
            int placeableLayer =
                LayerMask.NameToLayer("PlaceableObject");

            if (placeableLayer < 0)
            {
                placeableLayer = 26;
            }

            placementCollider.gameObject.layer =
                placeableLayer;

            placementCollider.gameObject.tag =
                "PlaceableObject";

            placementCollider.enabled = true;

            // Disable every collider except the placement collider.
            Collider[] allColliders =
                shell.GetComponentsInChildren<Collider>(true);

            foreach (Collider col in allColliders)
            {
                // Compared by reference, so the placement collider stays enabled whether it sits
                // on the shell root or on a child.
                if (col != placementCollider)
                {
                    col.enabled = false;
                }
            }

            // Only the position is copied directly; the rotation is rebuilt from Euler angles so
            // that tilt can be added.
            shell.transform.position =
                poster.transform.position;

            // Copy the poster's rotation and apply X/Z tilt on top.
            Vector3 posterEuler =
                poster.transform.eulerAngles;

            // Saved without tilt so ApplyTiltToShell can rebuild the rotation from it. For
            // example, poster angles (0, 90, 0) with tiltX 10 and tiltZ 0 give a shell rotation of
            // (10, 90, 0).
            Entries[index].PosterEuler = posterEuler;

            shell.transform.rotation =
                Quaternion.Euler(
                    posterEuler.x + PosterConfig.GetTiltX(index),
                    posterEuler.y,
                    posterEuler.z + PosterConfig.GetTiltZ(index)
                );

            // Kept at the shell origin with no local rotation, which the collider center computed
            // above relies on.
            posterVisual.transform.localPosition = Vector3.zero;
            posterVisual.transform.localRotation = Quaternion.identity;

            // The logs from here on only report the result; nothing below changes state.
            Plugin.LogInfo(
                $"POSTER SHELL CONFIG: " +
                $"Poster {index + 1} | " +
                $"pixels=" +
                $"{PosterConfig.GetWidthPixels(index)}x" +
                $"{PosterConfig.GetHeightPixels(index)} | " +
                $"unitySize={shellSize} | " +
                $"visualScale={visualScale}"
            );

            Plugin.LogInfo(
                $"FINAL Poster {index + 1} shell: " +
                $"position={shell.transform.position}, " +
                $"rotation={shell.transform.rotation.eulerAngles}"
            );

            Plugin.LogInfo(
                $"FINAL Poster {index + 1} visual: " +
                $"mesh={visualMeshFilter.sharedMesh.name}, " +
                $"position={posterVisual.transform.position}, " +
                $"rotation={posterVisual.transform.rotation.eulerAngles}, " +
                $"scale={posterVisual.transform.localScale}"
            );

            Plugin.LogInfo(
                $"FINAL Poster {index + 1} placement collider: " +
                $"position={placementCollider.transform.position}, " +
                $"rotation={placementCollider.transform.eulerAngles}, " +
                $"center={placementCollider.center}, " +
                $"size={placementCollider.size}, " +
                $"layer={placementCollider.gameObject.layer}, " +
                $"tag={placementCollider.gameObject.tag}"
            );

            return true;
        }

        /// <summary>
        /// Builds the hidden child that stands in for the poster's mesh. The poster needs a
        /// MeshFilter with a mesh and a MeshRenderer on its own GameObject, not on a child;
        /// otherwise null is returned and nothing is created. The child is parented with
        /// worldPositionStays set to false.
        /// </summary>
        private static GameObject? CreatePosterVisual(
            GameObject shell,
            GameObject poster
        )
        {
            if (shell == null || poster == null)
            {
                return null;
            }

            MeshFilter? sourceMeshFilter =
                poster.GetComponent<MeshFilter>();

            if (sourceMeshFilter == null)
            {
                Plugin.LogWarning(
                    $"Poster {poster.name} has no MeshFilter."
                );

                return null;
            }

            if (sourceMeshFilter.sharedMesh == null)
            {
                Plugin.LogWarning(
                    $"Poster {poster.name} has no mesh."
                );

                return null;
            }

            MeshRenderer? sourceRenderer =
                poster.GetComponent<MeshRenderer>();

            if (sourceRenderer == null)
            {
                Plugin.LogWarning(
                    $"Poster {poster.name} has no MeshRenderer."
                );

                return null;
            }

            GameObject visual =
                new GameObject("PosterVisual");

            visual.transform.SetParent(
                shell.transform,
                false
            );

            // Explicitly reset local transform. Do not copy the
            // source poster world transform.
            visual.transform.localPosition = Vector3.zero;
            visual.transform.localRotation = Quaternion.identity;
            visual.transform.localScale = Vector3.one;

            MeshFilter visualMeshFilter =
                visual.AddComponent<MeshFilter>();

            // Instantiate on a Mesh makes an independent copy, so flipping the winding below
            // leaves the poster's own mesh untouched.
            Mesh visualMesh =
                UnityEngine.Object.Instantiate(sourceMeshFilter.sharedMesh);

            // Flip the triangle winding of the copied mesh.
            int[] triangles = visualMesh.triangles;

            // Swapping the first and third index of each triangle reverses its winding, so (4, 5,
            // 6) becomes (6, 5, 4) and the face points the other way for back-face culling. The
            // loop condition stops before any incomplete trailing group.
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                int first = triangles[i + 0];

                triangles[i + 0] = triangles[i + 2];
                triangles[i + 2] = first;
            }

            // Writing the array back is needed because the triangles property returns a copy;
            // normals and bounds are then recalculated for the flipped faces, and ConfigureShell
            // reads these bounds.
            visualMesh.triangles = triangles;
            visualMesh.RecalculateNormals();
            visualMesh.RecalculateBounds();

            visualMeshFilter.sharedMesh = visualMesh;

            MeshRenderer visualRenderer =
                visual.AddComponent<MeshRenderer>();

            // The materials and lighting settings are copied so this renderer is set up like the
            // poster's, even though it stays disabled.
            visualRenderer.sharedMaterials =
                sourceRenderer.sharedMaterials;

            // Explicitly keep hidden.
            visualRenderer.enabled = false;
            visualRenderer.shadowCastingMode =
                sourceRenderer.shadowCastingMode;

            visualRenderer.receiveShadows =
                sourceRenderer.receiveShadows;

            visualRenderer.lightProbeUsage =
                sourceRenderer.lightProbeUsage;

            visualRenderer.reflectionProbeUsage =
                sourceRenderer.reflectionProbeUsage;

            Plugin.LogInfo(
                "Created PosterVisual from " +
                $"{poster.name}: " +
                $"mesh={visualMeshFilter.sharedMesh.name}, " +
                $"materials={visualRenderer.sharedMaterials.Length}"
            );

            return visual;
        }

        /// <summary>
        /// Scans every loaded GameObject, including inactive ones and prefab assets, and returns
        /// the first one named exactly ClassicPaintingContainer that has a NetworkObject on the
        /// root and a PlaceableShipObject on itself or a child. Returns null if none qualifies.
        /// </summary>
        private static GameObject? FindClassicPaintingPrefab()
        {
            GameObject[] gameObjects =
                Resources.FindObjectsOfTypeAll<GameObject>();

            foreach (GameObject gameObject in gameObjects)
            {
                if (gameObject == null)
                {
                    continue;
                }

                if (gameObject.name != "ClassicPaintingContainer")
                {
                    continue;
                }

                NetworkObject? networkObject =
                    gameObject.GetComponent<NetworkObject>();

                if (networkObject == null)
                {
                    continue;
                }

                PlaceableShipObject? placeableShipObject =
                    gameObject.GetComponentInChildren<PlaceableShipObject>();

                if (placeableShipObject == null)
                {
                    continue;
                }

                Plugin.LogInfo(
                    "Found ClassicPaintingContainer prefab."
                );

                return gameObject;
            }

            return null;
        }

        /// <summary>
        /// The posters themselves are only unregistered, not destroyed, and the next RegisterPoster
        /// call starts again at index 0.
        /// </summary>
        public static void ClearPosters()
        {
            foreach (PosterEntry entry in Entries)
            {
                if (entry.Shell != null)
                {
                    // Shells are destroyed before the list is cleared so none are left orphaned.
                    // Their PosterVisual children go with them, and Destroy takes effect at the
                    // end of the frame. The visual's flipped mesh copy is not destroyed with the
                    // GameObject, so it is destroyed first.
                    if (entry.PosterVisual != null)
                    {
                        UnityEngine.Object.Destroy(
                            entry.PosterVisual.GetComponent<MeshFilter>().sharedMesh
                        );
                    }

                    UnityEngine.Object.Destroy(entry.Shell);
                }
            }

            Entries.Clear();

            Plugin.LogDebug("Cleared registered posters.");
        }

        /// <summary>
        /// Logs component names, colliders including inactive ones, mesh statistics and transform
        /// axes for a newly registered poster. The configured pixel size is logged only for indices
        /// 0 to 3, the same range that CreateShells builds shells for.
        /// </summary>
        private static void LogPosterDiagnostics(GameObject poster)
        {
            Component[] components = poster.GetComponents<Component>();

            foreach (Component component in components)
            {
                if (component == null)
                {
                    continue;
                }

                Plugin.LogInfo(
                    "  Component: " + component.GetType().FullName
                );
            }

            Collider[] colliders =
                poster.GetComponentsInChildren<Collider>(true);

            if (colliders.Length == 0)
            {
                Plugin.LogInfo("  Collider: NONE");
            }
            else
            {
                foreach (Collider collider in colliders)
                {
                    Plugin.LogInfo(
                        "  Collider: " +
                        collider.GetType().FullName +
                        $", enabled={collider.enabled}, " +
                        $"isTrigger={collider.isTrigger}"
                    );
                }
            }

            MeshFilter? meshFilter =
                poster.GetComponent<MeshFilter>();

            if (meshFilter != null && meshFilter.sharedMesh != null)
            {
                Mesh mesh = meshFilter.sharedMesh;

                Plugin.LogInfo(
                    $"  Mesh: {mesh.name}, " +
                    $"vertices={mesh.vertexCount}, " +
                    $"boundsCenter={mesh.bounds.center}, " +
                    $"boundsSize={mesh.bounds.size}"
                );
            }
            else
            {
                Plugin.LogInfo("  Mesh: NONE");
            }

            Transform transform = poster.transform;

            Plugin.LogInfo(
                $"Position: {transform.position}, " +
                $"Rotation: {transform.rotation}, " +
                $"Forward: {transform.forward}, " +
                $"Up: {transform.up}, " +
                $"Right: {transform.right}"
            );

            int posterIndex = GetPosterIndex(poster);

            if (posterIndex >= 0 && posterIndex < 4)
            {
                Plugin.LogInfo(
                    $"POSTER GEOMETRY CONFIG: " +
                    $"Poster{posterIndex + 1} | " +
                    $"pixels={PosterConfig.GetWidthPixels(posterIndex)}x" +
                    $"{PosterConfig.GetHeightPixels(posterIndex)} | " +
                    $"unity=" +
                    $"{PosterConfig.PixelsToUnity(PosterConfig.GetWidthPixels(posterIndex)):0.###}x" +
                    $"{PosterConfig.PixelsToUnity(PosterConfig.GetHeightPixels(posterIndex)):0.###}"
                );
            }
        }

        /// <summary>
        /// Logs build-mode state and each shell's placement setup. It returns early when there is
        /// no ShipBuildModeManager or no entries, and skips posters without a shell or
        /// PlaceableShipObject.
        /// </summary>
        public static void LogBuildModeState()
        {
            ShipBuildModeManager? manager = ShipBuildModeManager.Instance;

            if (manager == null)
            {
                Plugin.LogWarning(
                    "ShipBuildModeManager.Instance is null."
                );

                return;
            }

            Plugin.LogInfo(
                "ShipBuildModeManager found: " +
                $"InBuildMode={manager.InBuildMode}"
            );

            if (Entries.Count == 0)
            {
                Plugin.LogWarning(
                    "No poster entries exist."
                );

                return;
            }

            for (int index = 0; index < Entries.Count; index++)
            {
                GameObject? shell = Entries[index].Shell;

                if (shell == null)
                {
                    Plugin.LogWarning(
                        $"Poster {index + 1} shell is null."
                    );

                    continue;
                }

                PlaceableShipObject? placeableShipObject =
                    shell.GetComponentInChildren<PlaceableShipObject>();

                if (placeableShipObject == null)
                {
                    Plugin.LogWarning(
                        $"Poster {index + 1} shell has no " +
                        "PlaceableShipObject."
                    );

                    continue;
                }

                Plugin.LogInfo(
                    $"Poster {index + 1} shell " +
                    "PlaceableShipObject: " +
                    placeableShipObject.gameObject.name
                );

                Plugin.LogInfo(
                    $"Poster {index + 1} shell layer=" +
                    $"{placeableShipObject.gameObject.layer}"
                );

                if (placeableShipObject.placeObjectCollider != null)
                {
                    Plugin.LogInfo(
                        $"Poster {index + 1} shell collider layer=" +
                        $"{placeableShipObject.placeObjectCollider.gameObject.layer}"
                    );

                    Plugin.LogInfo(
                        $"Poster {index + 1} shell collider tag=" +
                        $"{placeableShipObject.placeObjectCollider.gameObject.tag}"
                    );
                }

                Plugin.LogInfo(
                    $"Poster {index + 1} shell mainMesh=" +
                    (placeableShipObject.mainMesh?.gameObject.name ?? "NULL")
                );

                Plugin.LogInfo(
                    $"Poster {index + 1} shell mainMesh.mesh=" +
                    (placeableShipObject.mainMesh?.sharedMesh?.name ?? "NULL")
                );
            }
        }

        /// <summary>
        /// Casts a ray up to 4 units from the local player's gameplay camera along its forward
        /// direction, once per shell, masked to that shell's placement collider layer and ignoring
        /// triggers. A hit reports whichever collider on that layer was struck, which need not
        /// belong to the shell being tested.
        /// </summary>
        public static void TestShellRaycast()
        {
            if (Entries.Count == 0)
            {
                Plugin.LogWarning(
                    "Cannot test shell raycast: no posters."
                );

                return;
            }

            GameNetcodeStuff.PlayerControllerB? player =
                GameNetworkManager.Instance.localPlayerController;

            if (player == null)
            {
                Plugin.LogWarning(
                    "Cannot test shell raycast: local player is null."
                );

                return;
            }

            Camera? camera = player.gameplayCamera;

            if (camera == null)
            {
                Plugin.LogWarning(
                    "Cannot test shell raycast: gameplay camera is null."
                );

                return;
            }

            Ray ray = new Ray(
                camera.transform.position,
                camera.transform.forward
            );

            for (int index = 0; index < Entries.Count; index++)
            {
                GameObject? shell = Entries[index].Shell;

                if (shell == null)
                {
                    continue;
                }

                PlaceableShipObject? placeableShipObject =
                    shell.GetComponentInChildren<PlaceableShipObject>();

                if (placeableShipObject == null)
                {
                    continue;
                }

                Collider? placementCollider =
                    placeableShipObject.placeObjectCollider;

                if (placementCollider == null)
                {
                    continue;
                }

                int layer = placementCollider.gameObject.layer;
                // Turns the layer number into a one-bit mask, so layer 3 gives 1 << 3 = 8.
                int layerMask = 1 << layer;

                if (Physics.Raycast(
                    ray,
                    out RaycastHit hit,
                    4f,
                    layerMask,
                    QueryTriggerInteraction.Ignore
                ))
                {
                    Plugin.LogInfo(
                        $"POSTER {index + 1} TEST RAY HIT: " +
                        $"object={hit.collider.gameObject.name}, " +
                        $"tag={hit.collider.gameObject.tag}, " +
                        $"layer={hit.collider.gameObject.layer}, " +
                        $"distance={hit.distance}"
                    );
                }
            }
        }

        /// <summary>
        /// Logs the world position and rotation of each existing shell, skipping entries without
        /// one.
        /// </summary>
        public static void LogTestShellTransform()
        {
            for (int index = 0; index < Entries.Count; index++)
            {
                GameObject? shell = Entries[index].Shell;

                if (shell == null)
                {
                    continue;
                }

                Plugin.LogInfo(
                    $"POSTER {index + 1} SHELL TRANSFORM: " +
                    $"position={shell.transform.position}, " +
                    $"rotation={shell.transform.rotation.eulerAngles}"
                );
            }
        }

        /// <summary>
        /// Reapplies PosterConfig size and scale to an existing shell after a config change. Unlike
        /// ConfigureShell, GetShellSize receives the collider's current size rather than the
        /// clamped mesh bounds. A missing shell produces only a debug message, as config can change
        /// before shells exist.
        /// </summary>
        public static void ApplyConfigToShell(int index)
        {
            if (index < 0 || index >= Entries.Count)
            {
                return;
            }

            PosterEntry entry = Entries[index];

            if (entry.Shell == null)
            {
                Plugin.LogDebug(
                    $"Poster {index + 1} config changed, " +
                    "but its shell does not exist yet."
                );

                return;
            }

            PlaceableShipObject? placeableShipObject =
                entry.Shell.GetComponentInChildren<PlaceableShipObject>();

            if (placeableShipObject == null)
            {
                Plugin.LogWarning(
                    $"Poster {index + 1} shell has no " +
                    "PlaceableShipObject."
                );

                return;
            }

            BoxCollider? boxCollider =
                placeableShipObject.placeObjectCollider as BoxCollider;

            if (boxCollider == null)
            {
                Plugin.LogWarning(
                    $"Poster {index + 1} shell has no BoxCollider."
                );

                return;
            }

            Vector3 shellSize = PosterConfig.GetShellSize(
                index,
                boxCollider.size
            );

            // Assigned before the visual branch, so the size still updates when the visual or its
            // mesh is missing.
            boxCollider.size = shellSize;

            if (entry.PosterVisual != null)
            {
                MeshFilter? visualMeshFilter =
                    entry.PosterVisual.GetComponent<MeshFilter>();

                if (visualMeshFilter != null &&
                    visualMeshFilter.sharedMesh != null)
                {
                    Vector3 visualBoundsSize =
                        visualMeshFilter.sharedMesh.bounds.size;

                    // Recomputed from the mesh bounds rather than the current scale, so repeated
                    // calls do not compound.
                    entry.PosterVisual.transform.localScale =
                        PosterConfig.GetShellVisualScale(
                            index,
                            visualBoundsSize
                        );

                    // The collider center follows the new scale, as in ConfigureShell.
                    boxCollider.center =
                        Vector3.Scale(
                            visualMeshFilter.sharedMesh.bounds.center,
                            entry.PosterVisual.transform.localScale
                        );
                }
            }

            Plugin.LogInfo(
                $"Applied live config to Poster {index + 1}: " +
                $"pixels=" +
                $"{PosterConfig.GetWidthPixels(index)}x" +
                $"{PosterConfig.GetHeightPixels(index)} | " +
                $"collider={boxCollider.size}"
            );
        }

        /// <summary>
        /// Rebuilds the shell rotation from the stored setup angles plus the current tilt, then
        /// moves the poster onto the shell so both take the new tilt. For example, PosterEuler (0,
        /// 90, 0), a shell currently at Y 180 and tiltX 15 give a rotation of (15, 180, 0).
        /// </summary>
        public static void ApplyTiltToShell(int index)
        {
            if (index < 0 || index >= Entries.Count)
            {
                return;
            }

            PosterEntry entry = Entries[index];

            if (entry.Shell == null)
            {
                Plugin.LogWarning(
                    $"Cannot apply tilt to Poster {index + 1}: " +
                    "shell does not exist."
                );

                return;
            }

            GameObject shell = entry.Shell;
            // Read before the rotation is replaced, so its Y is the heading the shell had until
            // now.
            Vector3 shellEuler = shell.transform.eulerAngles;

            float tiltX =
                PosterConfig.GetTiltX(index);

            float tiltZ =
                PosterConfig.GetTiltZ(index);

            // The tilt is added to the poster's X and Z from setup, not to the current angles, so
            // repeated calls do not accumulate tilt. Only the shell's current Y heading is kept.
            shell.transform.rotation =
                Quaternion.Euler(
                    entry.PosterEuler.x + tiltX,
                    shellEuler.y,
                    entry.PosterEuler.z + tiltZ
                );

            SyncPosterToTransform(
                index,
                shell.transform.position,
                shell.transform.rotation
            );

            Plugin.LogInfo(
                $"Applied live tilt to Poster {index + 1}: " +
                $"X={tiltX:0.###}, " +
                $"Y={shellEuler.y:0.###}, " +
                $"Z={tiltZ:0.###}"
            );
        }
    }
}
