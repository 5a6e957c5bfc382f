// Stand-in for the host game (global namespace and GameNetcodeStuff): the round, its unlockables, the
// local player, and a plain ship build mode. The engine sends Start, Update and OnDestroy.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

public class UnlockableItem
{
    public string unlockableName = "";
    public int unlockableType;
    public bool IsPlaceable;
    public bool spawnPrefab;
    public bool hasBeenUnlockedByPlayer;
    public bool alreadyUnlocked;
    public bool canBeStored;
    public bool inStorage;
    public bool hasBeenMoved;
    public Vector3 placedPosition;
    public Vector3 placedRotation;
    public int maxNumber;
}

/// <summary>An asset: the same list serves every round.</summary>
public class UnlockablesList
{
    public List<UnlockableItem> unlockables = new();
}

public class StartOfRound : MonoBehaviour
{
    public UnlockablesList? unlockablesList;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnDestroy()
    {
    }
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance { get; private set; } = null!;

    public PlayerControllerB? localPlayerController;

    private void Awake() => Instance = this;
}

/// <summary>Puts its object at its offsets, which hold the pose it was placed at.</summary>
public class AutoParentToShip : MonoBehaviour
{
    public Vector3 positionOffset;
    public Vector3 rotationOffset;

    public void MoveToOffset() => transform.SetPositionAndRotation(positionOffset, Quaternion.Euler(rotationOffset));
}

public class PlaceableShipObject : MonoBehaviour
{
    public int unlockableID;
    public bool AllowPlacementOnWalls;
    public bool AllowPlacementOnCounters;
    public bool overrideWallOffset;
    public float wallOffset;
    public Collider? placeObjectCollider;
    public MeshFilter? mainMesh;
    public Transform? mainTransform;
    public AutoParentToShip? parentObject;
}

/// <summary>
/// Plain build mode: entering picks the placeable that the local player's camera ray hits, and the
/// ghost starts at its pose; each Update moves the ghost to where the ray meets a wall of the room;
/// confirming places the object at the ghost's pose and ends build mode.
/// </summary>
public class ShipBuildModeManager : MonoBehaviour
{
    public static ShipBuildModeManager Instance { get; private set; } = null!;

    public bool InBuildMode;
    public Transform? ghostObject;

    private PlaceableShipObject? placingObject;
    // The scene's values: placeables are on layer 26, the room's walls on layer 8.
    private int placeableShipObjectsMask = 1 << 26;
    private int roomMask = 1 << 8;

    private void Awake() => Instance = this;

    private Ray? PlayerRay()
    {
        Camera? camera = GameNetworkManager.Instance.localPlayerController?.gameplayCamera;
        return camera == null ? null : new Ray(camera.transform.position, camera.transform.forward);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void EnterBuildMode()
    {
        if (InBuildMode || ghostObject == null || PlayerRay() is not Ray ray ||
            !Physics.Raycast(ray, out RaycastHit hit, 4f, placeableShipObjectsMask, QueryTriggerInteraction.Ignore))
            return;
        placingObject = hit.collider.GetComponent<PlaceableShipObject>();
        if (placingObject == null)
            return;
        ghostObject.SetPositionAndRotation(placingObject.transform.position, placingObject.transform.rotation);
        InBuildMode = true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (!InBuildMode || placingObject == null || ghostObject == null || PlayerRay() is not Ray ray ||
            !Physics.Raycast(ray, out RaycastHit hit, 10f, roomMask, QueryTriggerInteraction.Ignore))
            return;
        float offset = placingObject.overrideWallOffset ? placingObject.wallOffset : 0f;
        ghostObject.position = hit.point + hit.normal * offset;
    }

    /// <summary>The player's confirm: places the object at the ghost's pose and ends build mode.</summary>
    public void ConfirmPlacement()
    {
        if (!InBuildMode || placingObject == null || ghostObject == null)
            return;
        PlaceShipObject(ghostObject.position, ghostObject.eulerAngles, placingObject);
        CancelBuildMode(cancelBeforePlacement: false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PlaceShipObject(Vector3 placementPosition, Vector3 placementRotation, PlaceableShipObject placeableObject)
    {
        if (placeableObject.parentObject == null)
            return;
        placeableObject.parentObject.positionOffset = placementPosition;
        placeableObject.parentObject.rotationOffset = placementRotation;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CancelBuildMode(bool cancelBeforePlacement = true)
    {
        InBuildMode = false;
        placingObject = null;
    }
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : MonoBehaviour
    {
        public Camera? gameplayCamera;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Update()
        {
        }
    }
}
