/*
 * Logs changes to the build-mode state and, while build mode is on, logs every move of the shell
 * at index 0. It runs as a postfix on ShipBuildModeManager.Update, so it checks every frame. The
 * last seen state, position and rotation are static, so all manager instances share them. Each
 * value is logged only when it differs from the one stored before.
 */
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;

namespace moveposters.Patches;

[HarmonyPatch(typeof(ShipBuildModeManager))]
internal static class BuildModePatches
{
    /// <summary>
    /// Starts false, so the first state log appears on the first entry into build mode and not at
    /// startup.
    /// </summary>
    private static bool _lastBuildModeState;
    /// <summary>
    /// Vector3 == in Unity compares with a small tolerance, so moves smaller than that tolerance
    /// are not logged.
    /// </summary>
    private static Vector3 _lastPosition;
    /// <summary>
    /// Stored as euler angles, so a rotation that ends up with the same angles counts as unchanged.
    /// </summary>
    private static Vector3 _lastRotation;

    [HarmonyPostfix]
    [HarmonyPatch("Update")]
    private static void LogBuildModeState(ShipBuildModeManager __instance)
    {
        if (__instance.InBuildMode != _lastBuildModeState)
        {
            _lastBuildModeState = __instance.InBuildMode;

            Plugin.LogInfo(
                "ShipBuildModeManager InBuildMode changed to " +
                $"{__instance.InBuildMode}");

            // The shell transform is logged only once at least one poster is registered.
            if (PosterFeature.AllPosters.Count > 0)
            {
                PosterFeature.LogTestShellTransform();
            }
        }

        if (!__instance.InBuildMode)
            return;

        var posters = PosterFeature.AllPosters;
        if (posters.Count == 0)
            return;

        var shell = PosterFeature.GetShell(0);
        if (shell == null)
            return;

        var position = shell.transform.position;
        var rotation = shell.transform.rotation.eulerAngles;

        if (position == _lastPosition && rotation == _lastRotation)
            return;

        _lastPosition = position;
        _lastRotation = rotation;

        Plugin.LogInfo(
            "TEST SHELL MOVED: " +
            $"position={position}, " +
            $"rotation={rotation}"
        );
    }
}
