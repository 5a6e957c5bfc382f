/*
 * Logs diagnostics just before ShipBuildModeManager.EnterBuildMode runs, showing what the local
 * player's camera ray would hit. It reads the manager's private placeableShipObjectsMask so its
 * raycasts use the same layers as the manager. On a hit it logs the collider and any
 * PlaceableShipObject on it. On a miss it aims a second ray straight at the collider of shell 0,
 * then lists the colliders in a sphere ahead of the camera. It changes no game state, and because
 * it is a void prefix the original EnterBuildMode runs in every case.
 */
using HarmonyLib;
using GameNetcodeStuff;
using UnityEngine;

namespace moveposters.Patches;

[HarmonyPatch(typeof(ShipBuildModeManager))]
internal static class BuildModeEnterPatch
{
    [HarmonyPrefix]
    [HarmonyPatch("EnterBuildMode")]
    private static void BeforeEnterBuildMode(ShipBuildModeManager __instance)
    {
        // GameNetworkManager.Instance is dereferenced without a check, so only the local player
        // controller is guarded against null here.
        var player =
            GameNetworkManager.Instance.localPlayerController;

        if (player == null)
        {
            Plugin.LogWarning(
                "EnterBuildMode called, but local player is null.");
            return;
        }

        if (player.gameplayCamera == null)
        {
            Plugin.LogWarning(
                "EnterBuildMode called, but gameplay camera is null.");
            return;
        }

        // AccessTools.Field finds non-public fields by name and is looked up again on every call;
        // it yields null if no field has this name, which the next check turns into a logged
        // error.
        var maskField = AccessTools.Field(
            typeof(ShipBuildModeManager),
            "placeableShipObjectsMask"
        );

        if (maskField == null)
        {
            Plugin.LogError(
                "Could not find placeableShipObjectsMask field.");
            return;
        }

        // The unboxing cast needs the field to hold an int; the same mask limits every raycast and
        // overlap test below.
        int layerMask = (int)maskField.GetValue(__instance);

        var ray = new Ray(
            player.gameplayCamera.transform.position,
            player.gameplayCamera.transform.forward
        );

        Plugin.LogInfo(
            "EnterBuildMode pressed. " +
            $"InBuildMode={__instance.InBuildMode}, " +
            $"mask={layerMask}, " +
            $"camera={ray.origin}, " +
            $"forward={ray.direction}"
        );

        // Rays reach at most 10 m, and trigger colliders are skipped, so only solid colliders on
        // the mask's layers count as hits.
        if (Physics.Raycast(
            ray,
            out var hit,
            10.0f,
            layerMask,
            QueryTriggerInteraction.Ignore))
        {
            Plugin.LogInfo(
                "BUILD RAY HIT: " +
                $"object={hit.collider.gameObject.name}, " +
                $"tag={hit.collider.gameObject.tag}, " +
                $"layer={hit.collider.gameObject.layer}, " +
                $"distance={hit.distance}"
            );

            // GetComponent checks only the hit object itself and not its parents, so a collider on
            // a child of a placeable logs NULL here.
            var placeable =
                hit.collider.gameObject
                    .GetComponent<PlaceableShipObject>();

            Plugin.LogInfo(
                "BUILD RAY PlaceableShipObject=" +
                (placeable != null
                    ? placeable.gameObject.name
                    : "NULL")
            );
        }
        else
        {
            Plugin.LogInfo("BUILD RAY HIT NOTHING.");

            // Only the shell at index 0 is tested when the view ray misses.
            var shell = PosterFeature.GetShell(0);

            if (shell != null)
            {
                var placeable =
                    shell.GetComponentInChildren<PlaceableShipObject>();

                if (placeable != null &&
                    placeable.placeObjectCollider != null)
                {
                    var collider =
                        placeable.placeObjectCollider;

                    // Aiming at the bounds center tests whether the shell can be reached at all,
                    // wherever the camera happens to point.
                    Vector3 targetPoint =
                        collider.bounds.center;

                    Vector3 directRayDirection =
                        (targetPoint - ray.origin).normalized;

                    float distance =
                        Vector3.Distance(
                            ray.origin,
                            targetPoint
                        );

                    Plugin.LogInfo(
                        "DIRECT SHELL TEST: " +
                        $"target={targetPoint}, " +
                        $"distance={distance}, " +
                        $"direction={directRayDirection}"
                    );

                    // The range is 0.5 m past the center so the ray reaches the collider surface;
                    // for a center 2.0 m away the limit is 2.5 m. A miss means no collider in the
                    // mask lies on that path, for example when the shell's layer is outside the
                    // mask or the camera starts inside the collider, since Unity raycasts skip
                    // colliders that contain their origin.
                    if (Physics.Raycast(
                        ray.origin,
                        directRayDirection,
                        out var directHit,
                        distance + 0.5f,
                        layerMask,
                        QueryTriggerInteraction.Ignore))
                    {
                        Plugin.LogInfo(
                            "DIRECT SHELL RAY HIT: " +
                            $"object={directHit.collider.gameObject.name}, " +
                            $"tag={directHit.collider.gameObject.tag}, " +
                            $"layer={directHit.collider.gameObject.layer}, " +
                            $"distance={directHit.distance}"
                        );
                    }
                    else
                    {
                        Plugin.LogError(
                            "DIRECT SHELL RAY MISSED THE SHELL!"
                        );
                    }
                }
            }

            // A 3 m sphere centered 3 m along the view direction spans 0 to 6 m ahead, so its edge
            // touches the camera position.
            var nearby = Physics.OverlapSphere(
                ray.origin + ray.direction * 3.0f,
                3.0f,
                layerMask,
                QueryTriggerInteraction.Ignore
            );

            Plugin.LogInfo(
                $"Found {nearby.Length} layer-" +
                "26 colliders " +
                $"within 3m of ray."
            );

            foreach (var collider in nearby)
            {
                Plugin.LogInfo(
                    "Nearby build collider: " +
                    $"object={collider.gameObject.name}, " +
                    $"tag={collider.gameObject.tag}, " +
                    $"layer={collider.gameObject.layer}, " +
                    $"position={collider.transform.position}"
                );
            }
        }
    }
}
