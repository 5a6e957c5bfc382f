/*
 * Makes a real poster follow the build-mode ghost while its placeable is being moved, and puts it
 * back if placement is cancelled. AfterEnterBuildMode reads the manager's private placingObject,
 * maps its unlockable ID to a poster index and records that poster's current transform.
 * FollowPosterGhost then copies the ghost's pose onto the poster each Update. AfterCancelBuildMode
 * restores the recorded pose when needed and clears the state. The static fields link these three
 * postfixes, so following starts only after an EnterBuildMode that picked up a poster.
 */
using HarmonyLib;
using UnityEngine;

namespace moveposters.Patches;

[HarmonyPatch(typeof(ShipBuildModeManager))]
internal static class PosterLiveMovementPatch
{
    /// <summary>
    /// -1 means no poster is being moved; both Update and Cancel return early while it stays -1.
    /// </summary>
    private static int _activePosterIndex = -1;
    /// <summary>
    /// Kept separate so a restore only ever uses a transform that was actually recorded.
    /// </summary>
    private static bool _hasOriginalPosterTransform;

    private static Vector3 _originalPosterPosition;
    private static Quaternion _originalPosterRotation;

    [HarmonyPostfix]
    [HarmonyPatch("EnterBuildMode")]
    private static void AfterEnterBuildMode(
        ShipBuildModeManager __instance)
    {
        // The ?. turns a missing field into null, and the as cast gives null for anything that is
        // not a PlaceableShipObject; either case returns below.
        var placingObject =
            AccessTools.Field(
                typeof(ShipBuildModeManager),
                "placingObject"
            )?.GetValue(__instance)
            as PlaceableShipObject;

        if (placingObject == null)
            return;

        int unlockableId =
            placingObject.unlockableID;

        // Only IDs registered by PosterUnlockables pass, so picking up other furniture leaves the
        // stored state unchanged.
        if (!PosterUnlockables.IsPosterId(unlockableId))
            return;

        int posterIndex =
            PosterFeature.GetPosterIndexByUnlockableId(
                unlockableId
            );

        if (posterIndex < 0)
            return;

        var poster =
            PosterFeature.GetPoster(posterIndex);

        if (poster == null)
            return;

        // The world pose is captured before any following starts, so a cancel can put the poster
        // back exactly where it was.
        _activePosterIndex =
            posterIndex;

        _originalPosterPosition =
            poster.transform.position;

        _originalPosterRotation =
            poster.transform.rotation;

        _hasOriginalPosterTransform =
            true;

        Plugin.LogInfo(
            $"Started live movement for Poster {posterIndex + 1}. " +
            $"Original position={_originalPosterPosition}, " +
            $"rotation={_originalPosterRotation.eulerAngles}"
        );
    }

    [HarmonyPostfix]
    [HarmonyPatch("Update")]
    private static void FollowPosterGhost(
        ShipBuildModeManager __instance)
    {
        if (!__instance.InBuildMode) return;
        
        if (_activePosterIndex < 0)
            return;

        var placingObject =
            AccessTools.Field(
                typeof(ShipBuildModeManager),
                "placingObject"
            )?.GetValue(__instance)
            as PlaceableShipObject;

        if (placingObject == null)
            return;

        // Stop following if the
        // unlockable no longer matches.
        if (!PosterUnlockables.IsPosterId(
                placingObject.unlockableID))
        {
            return;
        }

        // ghostObject's transform is the preview pose the player is steering.
        var ghost =
            __instance.ghostObject;

        if (ghost == null)
            return;

        // The index used is the one captured at entry and is not worked out again from
        // placingObject, so the poster follows the ghost every frame until Cancel resets the
        // index.
        PosterFeature.SyncPosterToTransform(
            _activePosterIndex,
            ghost.transform.position,
            ghost.transform.rotation
        );
    }

    [HarmonyPostfix]
    [HarmonyPatch("CancelBuildMode")]
    private static void AfterCancelBuildMode(
        ShipBuildModeManager __instance,
        bool cancelBeforePlacement)
    {
        if (_activePosterIndex < 0)
            return;

        // When cancelBeforePlacement is false the poster keeps the pose it was last synced to.
        if (cancelBeforePlacement &&
            _hasOriginalPosterTransform)
        {
            PosterFeature.SyncPosterToTransform(
                _activePosterIndex,
                _originalPosterPosition,
                _originalPosterRotation
            );

            Plugin.LogInfo(
                $"Cancelled Poster {_activePosterIndex + 1} movement; " +
                "restored original transform."
            );
        }

        // The state is reset on every cancel that reaches this point, so the next build session
        // starts fresh.
        _activePosterIndex = -1;
        _hasOriginalPosterTransform = false;
    }
}
