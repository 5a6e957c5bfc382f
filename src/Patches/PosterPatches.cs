/*
 * Hooks StartOfRound to set up poster support and to clear registered posters when the round
 * object is destroyed. On Start it allocates four synthetic unlockables. If a type named
 * CustomPosters.PosterManager can be found at runtime, it also patches that type's
 * ApplyPosterTransform with a postfix by hand. That postfix registers each poster object and asks
 * PosterFeature to create shells once at least four are registered. Two static flags make each
 * setup step succeed at most once per process, even though Start fires on every load.
 */
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;

namespace moveposters.Patches;

[HarmonyPatch(typeof(StartOfRound))]
internal static class PosterPatches
{
    private static bool _customPostersPatched;
    private static bool _posterUnlockablesInitialized;

    [HarmonyPostfix]
    [HarmonyPatch("Start")]
    private static void OnRoundStart(StartOfRound __instance)
    {
        InitializePosterUnlockables(__instance);
        TryPatchCustomPosters();
    }

    /// <summary>
    /// The ship unloads with its round, so the next load registers its posters and builds their
    /// shells again.
    /// </summary>
    [HarmonyPostfix]
    [HarmonyPatch("OnDestroy")]
    private static void OnRoundDestroyed()
    {
        PosterFeature.ClearPosters();
    }
    private static void InitializePosterUnlockables(StartOfRound round)
    {
        // The flag is set only after a successful call, so a Start whose list was null retries on
        // the next round.
        if (_posterUnlockablesInitialized)
            return;

        if (round.unlockablesList == null)
        {
            Plugin.LogWarning("UnlockablesList is null. Cannot initialize poster unlockables");
            return;
        }

        // The count of 4 here goes with the >= 4 threshold in AfterApplyPosterTransform; changing
        // one without the other shifts when shells get created.
        PosterUnlockables.Initialize(round, 4);
        _posterUnlockablesInitialized = true;
    }
    private static void TryPatchCustomPosters()
    {
        if (_customPostersPatched)
            return;

        // The type is looked up by name at runtime, so this assembly needs no compile-time
        // reference to CustomPosters; the result is null when no loaded type matches.
        var posterManagerType = AccessTools.TypeByName("CustomPosters.PosterManager");

        if (posterManagerType == null)
        {
            Plugin.LogDebug("CustomPosters not detected. Skipping CustomPosters integration.");
            return;
        }

        var applyPosterTransform = AccessTools.Method(posterManagerType, "ApplyPosterTransform");

        if (applyPosterTransform == null)
        {
            Plugin.LogWarning("CustomPosters detected, but ApplyPosterTransform was not found.");
            return;
        }

        var postfix = new HarmonyMethod(typeof(PosterPatches), nameof(AfterApplyPosterTransform));

        // Harmony is assigned in Plugin.Patch during Awake, before any StartOfRound patch can run.
        // A manual Patch call is needed because the target type is known only by name.
        Plugin.Harmony!.Patch(applyPosterTransform, postfix: postfix);
        // Set only after a successful patch, so the early-return paths try again on the next
        // Start.
        _customPostersPatched = true;

        Plugin.LogInfo("CustomPosters detected. Poster transform integration enabled.");
    }
    private static void AfterApplyPosterTransform(GameObject poster)
    {
        if (poster == null)
            return;

        PosterFeature.RegisterPoster(poster);

        // CreateShells is called on the registration that brings the count to four, and again on
        // every later registration while the count stays at four or more.
        if (PosterFeature.AllPosters.Count >= 4)
        {
            PosterFeature.CreateShells();
        }
    }
}
