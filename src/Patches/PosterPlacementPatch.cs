/*
 * Postfixes every ShipBuildModeManager method named PlaceShipObject. When a synthetic poster
 * unlockable is placed, it calls MoveToOffset on the placeable's parent object, then syncs the
 * matching real poster to its shell. TargetMethods finds the overloads through reflection. The
 * postfix takes __args, so one method fits any signature and picks out the first
 * PlaceableShipObject argument.
 */
using HarmonyLib;
using System.Reflection;
using System.Collections.Generic;

namespace moveposters.Patches;

[HarmonyPatch(typeof(ShipBuildModeManager))]
internal static class PosterPlacementPatch
{
    /// <summary>
    /// HarmonyTargetMethods stands in for a single-target attribute; each method yielded here gets
    /// the same postfix.
    /// </summary>
    [HarmonyTargetMethods]
    static IEnumerable<MethodBase> TargetMethods()
    {
        // Public and non-public instance methods are both searched, so an overload is found
        // whatever its access level.
        var methods =
            typeof(ShipBuildModeManager)
                .GetMethods(
                    BindingFlags.Instance |
                    BindingFlags.NonPublic |
                    BindingFlags.Public
                );

        foreach (var method in methods)
        {
            if (method.Name != "PlaceShipObject")
                continue;

            Plugin.LogInfo(
                $"Found PlaceShipObject overload: {method}"
            );

            yield return method;
        }
    }

    [HarmonyPostfix]
    private static void AfterPlaceShipObject(
        object[] __args)
    {
        // Harmony passes the original call's arguments as an object array, which lets this one
        // postfix serve every overload.
        if (__args == null)
            return;

        PlaceableShipObject placeable = null;

        // Find the actual placed object.
        foreach (var arg in __args)
        {
            // The first PlaceableShipObject argument wins if more than one is passed.
            if (arg is PlaceableShipObject thePlaceable)
            {
                placeable = thePlaceable;
                break;
            }
        }

        if (placeable == null)
        {
            Plugin.LogWarning(
                "PlaceShipObject completed, " +
                "but no PlaceableShipObject argument was found."
            );
            return;
        }

        int unlockableId =
            placeable.unlockableID;

        // Ignore every non-poster placeable.
        if (!PosterUnlockables.IsPosterId(unlockableId))
            return;

        Plugin.LogInfo(
            "POSTER PLACED: " +
            $"id={unlockableId}, " +
            $"placeable={placeable.gameObject.name}"
        );

        // parentObject carries the position and rotation offsets logged next; the before and after
        // logs bracket MoveToOffset so its effect on the shell can be compared with them.
        var parent =
            placeable.parentObject;

        if (parent == null)
        {
            Plugin.LogError(
                $"Poster id={unlockableId} has no AutoParentToShip."
            );
            return;
        }

        Plugin.LogInfo(
            "Before MoveToOffset: " +
            $"shellPosition={parent.transform.position}, " +
            $"shellRotation={parent.transform.eulerAngles}, " +
            $"positionOffset={parent.positionOffset}, " +
            $"rotationOffset={parent.rotationOffset}"
        );

        // This runs before SyncPosterToShell, so the poster copies the shell's pose after this
        // call rather than before it.
        parent.MoveToOffset();

        int posterIndex =
            PosterFeature.GetPosterIndexByUnlockableId(unlockableId);

        // A poster ID with no registered poster index skips the sync but still logs the shell's
        // final transform.
        if (posterIndex >= 0)
        {
            PosterFeature.SyncPosterToShell(posterIndex);

            Plugin.LogInfo(
                $"Synced actual Poster {posterIndex + 1} to placed shell."
            );
        }

        Plugin.LogInfo(
            "After MoveToOffset: " +
            $"shellPosition={parent.transform.position}, " +
            $"shellRotation={parent.transform.eulerAngles}"
        );
    }
}
