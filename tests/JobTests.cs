/*
 * xUnit tests that drive the plug-in through the ShipLayout helpers, the way a host would. They
 * set config values, aim the camera, step frames, press keys, and leave or load the ship, then
 * check transforms, colliders, the log text and the config file. The "Game" collection makes every
 * test share one game state, and xUnit never runs tests in the same collection in parallel. Most
 * tests begin with Reload() so they start from posters built fresh from config. Tests that change
 * a config value, the network role or the unlockable state set it back before ending, so later
 * tests see the defaults.
 */
using System.IO;
using System.Linq;
using CustomPosters;
using example;
using GameNetcodeStuff;
using HarmonyLib;
using Unity.Netcode;
using UnityEngine;
using Xunit;
using static moveposters.Tests.Game;

namespace moveposters.Tests;

/// <summary>One test a job, driven as the example host drives the plug-in.</summary>
[Collection("Game")]
public sealed class JobTests
{
    [Fact]
    public void LoadAppliesEveryPatch()
    {
        // Turns each patched method into "Type.Method" so it can be compared with the plain
        // strings below.
        var patched = Plugin.Harmony!.GetPatchedMethods().Select(m => $"{m.DeclaringType!.Name}.{m.Name}").ToList();

        // The plug-in object the helpers loaded must be the very instance the plug-in reports for
        // itself.
        Assert.Same(ShipLayout.Plugin, Plugin.Instance);
        foreach (string method in new[] { "StartOfRound.Start", "StartOfRound.OnDestroy", "ShipBuildModeManager.EnterBuildMode",
                     "ShipBuildModeManager.Update", "ShipBuildModeManager.CancelBuildMode", "ShipBuildModeManager.PlaceShipObject",
                     "PlayerControllerB.Update" })
            Assert.Contains(method, patched);
    }

    [Fact]
    public void EachLogLevelPrintsOnlyWhileItsSwitchIsOn()
    {
        // Each entry pairs a key in the Logging section, the prefix its log line must start with,
        // and the method that writes at that level.
        var levels = new (string Key, string Tag, System.Action<object> Log)[]
        {
            ("LogErrors", "[Error", Plugin.LogError), ("LogWarnings", "[Warning", Plugin.LogWarning),
            ("LogInfo", "[Info", Plugin.LogInfo), ("LogDebugs", "[Debug", Plugin.LogDebug),
        };
        foreach (var (key, tag, log) in levels)
        {
            // Keeps the serialized value so each switch is put back as it was, not forced to true.
            string before = ShipLayout.Plugin.Config["Logging", key].GetSerializedValue();
            ShipLayout.Set("Logging", key, "false");
            log($"{key} off");
            ShipLayout.Set("Logging", key, "true");
            log($"{key} on");
            ShipLayout.Set("Logging", key, before);

            // The off message must be absent; Single then requires the on message on exactly one
            // line, and that line must start with the level tag.
            Assert.DoesNotContain($"{key} off", Log);
            Assert.StartsWith(tag, Log.Split('\n').Single(line => line.Contains($"{key} on")));
        }
    }

    [Fact]
    public void ConfigFileValuesAreUsedAtLoadAndDefaultsWritten()
    {
        // Reload reads the config file again, so the checks below see values loaded at startup and
        // the defaults written back to disk.
        Reload();
        string file = File.ReadAllText(ConfigPath);

        Assert.Equal(0.6f, Collider(1).size.y, 4);
        Assert.Equal(5f, Shell(3).transform.eulerAngles.x, 2);
        Assert.Contains("Poster1 Width = 639", file);
        Assert.Contains("Poster2 Height = 600", file);
        Assert.Contains("# Default value: 488", file);
    }

    [Fact]
    public void LiveChangesResizeAndRetiltTheShell()
    {
        Reload();
        GameObject visual = Shell(0).transform.Find("PosterVisual")!.gameObject;

        // Applied live, with no Reload, so the shell must update from the config change alone.
        ShipLayout.Set("Poster Shell Dimensions", "Poster1 Width", "800");
        ShipLayout.Set("Poster Original Tilt", "Poster1 Tilt Z", "10");

        // A width of 800 shows as 0.8 on both the collider and the visual scale, while the height
        // stays 0.488; only the depth differs (0.01 against 1).
        AssertNear(new Vector3(0.8f, 0.488f, 0.01f), Collider(0).size);
        AssertNear(new Vector3(0.8f, 0.488f, 1f), visual.transform.localScale);
        // Poster 1's own 2 degree lean stays under the new tilt, as at setup.
        AssertNear(new Vector3(2f, 180f, 10f), Shell(0).transform.eulerAngles);
        AssertNear(new Vector3(2f, 180f, 10f), Poster(0).transform.eulerAngles);

        // Restores the values so later tests see the defaults.
        ShipLayout.Set("Poster Shell Dimensions", "Poster1 Width", "639");
        ShipLayout.Set("Poster Original Tilt", "Poster1 Tilt Z", "0");
    }

    [Fact]
    public void RoundStartAppendsFourUnlockablesAndHooksCustomPosters()
    {
        // FindObjectsOfTypeAll also returns inactive objects, so this finds the round even if it
        // is disabled.
        var round = Resources.FindObjectsOfTypeAll<StartOfRound>().First();
        var unlockables = round.unlockablesList!.unlockables;
        var hook = Harmony.GetPatchInfo(AccessTools.Method(typeof(PosterManager), "ApplyPosterTransform"))!;

        // Seven entries: the four posters take IDs 3 to 6, so three unlockables came before them.
        Assert.Equal(7, unlockables.Count);
        Assert.Equal(new[] { 3, 4, 5, 6 }, PosterUnlockables.PosterIds);
        for (int i = 0; i < 4; i++)
            Assert.Equal($"MovePosters Poster {i + 1}", unlockables[PosterUnlockables.PosterIds[i]].unlockableName);
        // Proves the plug-in hooked the CustomPosters transform method by finding a postfix owned
        // by its own GUID.
        Assert.Contains(hook.Postfixes, p => p.owner == MyPluginInfo.PLUGIN_GUID);
    }

    [Fact]
    public void HostBuildsOneShellPerPosterAndClientNone()
    {
        Reload();
        for (int i = 0; i < 4; i++)
        {
            GameObject shell = Shell(i);
            var placeable = shell.GetComponentInChildren<PlaceableShipObject>()!;
            var visual = shell.transform.Find("PosterVisual")!.GetComponent<MeshFilter>()!;
            int[] source = Poster(i).GetComponent<MeshFilter>()!.sharedMesh!.triangles;

            Assert.Equal(PosterUnlockables.PosterIds[i], placeable.unlockableID);
            AssertNear(PosterConfig.GetShellSize(i, Vector3.zero), Collider(i).size);
            AssertNear(Poster(i).transform.position, shell.transform.position);
            // eulerAngles are always reported in [0, 360), so the configured tilt is wrapped the
            // same way: a tilt of -5 becomes (-5 + 360) % 360 = 355.
            Assert.Equal((PosterConfig.GetTiltZ(i) + 360f) % 360f, shell.transform.eulerAngles.z, 2);
            Assert.Equal(26, Collider(i).gameObject.layer);
            Assert.Equal("PlaceableObject", Collider(i).gameObject.tag);
            // Only the placement collider may be enabled; any other enabled collider in the shell
            // fails the test.
            Assert.Equal(new[] { Collider(i) }, shell.GetComponentsInChildren<Collider>(true).Where(c => c.enabled));
            // No renderer is enabled, so the shell itself is invisible.
            Assert.DoesNotContain(shell.GetComponentsInChildren<MeshRenderer>(true), r => r.enabled);
            // Each triangle's three indices are reversed, e.g. (0, 1, 2) becomes (2, 1, 0), which
            // flips the winding so the visual faces the other way.
            Assert.Equal(source.Chunk(3).SelectMany(t => t.Reverse()), visual.sharedMesh!.triangles);
            Assert.True(shell.GetComponent<NetworkObject>()!.IsSpawned);
        }

        // As a client, Load still registers all four posters but builds no shells.
        ShipLayout.Leave();
        NetworkManager.Singleton!.Shutdown();
        NetworkManager.Singleton.StartClient();
        ShipLayout.Load();
        Assert.Empty(ShipLayout.Shells());
        Assert.Equal(4, PosterFeature.AllPosters.Count);

        // Goes back to host and reloads so later tests find shells again.
        NetworkManager.Singleton.Shutdown();
        NetworkManager.Singleton.StartHost();
        Reload();
    }

    [Fact]
    public void PosterFollowsTheGhostAndCancelPutsItBack()
    {
        Reload();
        Vector3 start = Poster(0).transform.position;

        // From z = 2, direction (0.5, 0, 1) reaches the wall at z = 5 after 3 units of z, so x
        // moves by 1.5 from -3 to -1.5; the poster sits at z 4.99.
        ShipLayout.Look(new Vector3(-3f, 1.5f, 2f), Vector3.forward);
        ShipLayout.BuildMode.EnterBuildMode();
        ShipLayout.Look(new Vector3(-3f, 1.5f, 2f), new Vector3(0.5f, 0f, 1f));
        ShipLayout.Frame();
        AssertNear(new Vector3(-1.5f, 1.5f, 4.99f), Poster(0).transform.position);

        // Cancelling before placement must return the poster to where it started.
        ShipLayout.BuildMode.CancelBuildMode(cancelBeforePlacement: true);
        AssertNear(start, Poster(0).transform.position);
    }

    [Fact]
    public void PlacementMovesTheShellAndPutsThePosterOnIt()
    {
        Reload();
        ShipLayout.Look(new Vector3(1f, 1.5f, 2f), Vector3.forward);
        ShipLayout.BuildMode.EnterBuildMode();
        // From (1, 1.5, 2), direction (-0.2, 0.2, 1) needs 3 units to reach z = 5, giving x = 1 -
        // 0.6 = 0.4 and y = 1.5 + 0.6 = 2.1.
        ShipLayout.Look(new Vector3(1f, 1.5f, 2f), new Vector3(-0.2f, 0.2f, 1f));
        ShipLayout.Frame();
        ShipLayout.BuildMode.ConfirmPlacement();
        // Cancelling after placement restores nothing.
        ShipLayout.BuildMode.CancelBuildMode(cancelBeforePlacement: true);

        AssertNear(new Vector3(0.4f, 2.1f, 4.99f), Shell(2).transform.position);
        AssertNear(Shell(2).transform.position, Poster(2).transform.position);
        AssertNear(Shell(2).transform.eulerAngles, Poster(2).transform.eulerAngles);
    }

    [Fact]
    public void EnteringBuildModeLogsWhatTheBuildRayHits()
    {
        Reload();
        // The log is checked only at the end, so every message from this whole sequence counts.
        ShipLayout.Frame();
        ShipLayout.Look(new Vector3(-3f, 1.5f, 2f), Vector3.forward);
        ShipLayout.BuildMode.EnterBuildMode();
        ShipLayout.Frame();
        // With the shell's own 2 degree lean, a Tilt X of 7 is logged as a shell rotation of 9.
        ShipLayout.Set("Poster Original Tilt", "Poster1 Tilt X", "7");
        ShipLayout.Frame();
        ShipLayout.Set("Poster Original Tilt", "Poster1 Tilt X", "0");
        ShipLayout.BuildMode.CancelBuildMode();
        // Re-enters build mode aimed slightly upward, where the build ray hits nothing; the direct
        // shell ray and nearby-collider messages come from this pass.
        ShipLayout.Look(new Vector3(-3f, 1.5f, 2f), new Vector3(0f, 0.3f, 1f));
        ShipLayout.BuildMode.EnterBuildMode();

        // Assert.Contains on a string checks for a substring, so each message may sit anywhere in
        // the log.
        Assert.Contains("BUILD RAY HIT: object=PlacementCollider, tag=PlaceableObject, layer=26", Log);
        Assert.Contains("BUILD RAY PlaceableShipObject=PlacementCollider", Log);
        Assert.Contains("InBuildMode changed to True", Log);
        Assert.Contains("TEST SHELL MOVED: position=(-3.00, 1.50, 4.99), rotation=(9.00, 180.00, 0.00)", Log);
        Assert.Contains("BUILD RAY HIT NOTHING.", Log);
        Assert.Contains("DIRECT SHELL RAY HIT: object=PlacementCollider", Log);
        Assert.Contains("Nearby build collider: object=PlacementCollider", Log);
    }

    [Fact]
    public void AimedPosterIsSelectedMovedAlongTheWallAndTurned()
    {
        Reload();
        ShipLayout.Look(new Vector3(-1f, 1.5f, 2f), Vector3.forward);
        ShipLayout.Frame();
        // Aiming straight ahead from x = -1 selects the second poster.
        Assert.Same(Poster(1), PosterSelector.SelectedPoster);

        // The first m lets the poster follow the aim and the second ends it; r turns it while it
        // moves.
        ShipLayout.Press("m");
        ShipLayout.Look(new Vector3(-1f, 1.5f, 2f), new Vector3(0f, -0.2f, 1f));
        ShipLayout.Frame();
        ShipLayout.Press("r");
        ShipLayout.Press("m");
        // This last look would hit the wall at y = 2.1, so the 0.9 asserted below shows the second
        // m stopped the move.
        ShipLayout.Look(new Vector3(-1f, 1.5f, 2f), new Vector3(0f, 0.2f, 1f));
        ShipLayout.Frame();

        // The wall at z = 5 is hit at y = 0.9; the poster stands off it by (0.01 + 0.5) / 20 + 0.01.
        AssertNear(new Vector3(-1f, 0.9f, 5f - 0.0355f), Poster(1).transform.position);
        // Ends turned to 195 degrees, against the 180 its shell has at setup.
        AssertNear(new Vector3(0f, 195f, 0f), Poster(1).transform.eulerAngles);
    }

    [Fact]
    public void LeavingClearsThePostersAndLoadingBuildsThemAgain()
    {
        Reload();
        // Kept so the old shell can be checked for destruction after leaving.
        GameObject oldShell = Shell(0);

        ShipLayout.Leave();
        Assert.Empty(PosterFeature.AllPosters);
        // Unity's overloaded == reports a destroyed object as null, which Assert.Null would not
        // see.
        Assert.True(oldShell == null);

        ShipLayout.Load();
        Assert.Equal(4, PosterFeature.AllPosters.Count);
        Assert.Equal(4, ShipLayout.Shells().Length);
        // The fourth live poster keeps index 3 after rebuilding.
        Assert.Equal(3, PosterFeature.GetPosterIndex(ShipLayout.LivePosters()[3]));
    }
}
