/*
 * Tests the edge cases that the job tests rely on: indices outside the four posters, a round
 * without unlockable IDs, a poster registered twice, and the selector choosing between two
 * posters. They share the "Game" collection's state, so any test that breaks that state rebuilds
 * it before ending.
 */
using example;
using UnityEngine;
using Xunit;
using static moveposters.Tests.Game;

namespace moveposters.Tests;

/// <summary>The rules, branches and error paths that the jobs rest on.</summary>
[Collection("Game")]
public sealed class RuleTests
{
    [Fact]
    public void PosterConfigGuardsIndicesAndNearZeroBounds()
    {
        // Out-of-range indices must get this fallback back, unchanged.
        var fallback = new Vector3(1f, 2f, 3f);

        // Index 4 (one past the last poster) and -1 are both guarded: width 0, tilt 0, the
        // fallback size, and a scale of one.
        Assert.Equal(0, PosterConfig.GetWidthPixels(4));
        Assert.Equal(0f, PosterConfig.GetTiltZ(-1));
        Assert.Equal(fallback, PosterConfig.GetShellSize(4, fallback));
        Assert.Equal(Vector3.one, PosterConfig.GetShellVisualScale(-1, fallback));
        // Width keeps scale 1 for a near-zero mesh; height is 0.488 over 0.5.
        AssertNear(new Vector3(1f, 0.976f, 1f), PosterConfig.GetShellVisualScale(0, new Vector3(0.00001f, 0.5f, 0f)));
    }

    [Fact]
    public void WithoutUnlockableIdsPostersGetNoShell()
    {
        // The Initialized setter is reached through reflection, since the test must switch it off
        // and back on.
        var initialized = typeof(PosterUnlockables).GetProperty(nameof(PosterUnlockables.Initialized))!;
        // GetId returns -1 outside the range 0 to 3.
        Assert.Equal(-1, PosterUnlockables.GetId(4));
        Assert.Equal(-1, PosterUnlockables.GetId(-1));

        // Leaves first, so the next Load runs with the IDs marked as not initialized.
        ShipLayout.Leave();
        initialized.SetValue(null, false);
        try
        {
            ShipLayout.Load();
            Assert.Equal(-1, PosterUnlockables.GetId(0));
            Assert.Equal(4, PosterFeature.AllPosters.Count);
            Assert.Empty(ShipLayout.Shells());
            Assert.Contains("Poster 1 has no unlockable ID", Log);
        }
        finally
        {
            initialized.SetValue(null, true);
            Reload();
        }
    }

    [Fact]
    public void RegisteringAPosterTwiceKeepsItsFirstIndex()
    {
        Reload();
        GameObject poster = ShipLayout.LivePosters()[2];

        // A second registration of the same object must neither add an entry nor change its index.
        PosterFeature.RegisterPoster(poster);

        Assert.Equal(2, PosterFeature.GetPosterIndex(poster));
        Assert.Equal(4, PosterFeature.AllPosters.Count);
    }

    [Fact]
    public void SelectorPicksTheNearestPosterAndAMissClearsIt()
    {
        Reload();
        // Poster 2 hangs in front of poster 1, on the same line of sight.
        Poster(1).transform.position = new Vector3(-3f, 1.5f, 4f);

        // Poster 2 sits at z = 4, so the forward ray from z = 2 reaches it before poster 1.
        ShipLayout.Look(new Vector3(-3f, 1.5f, 2f), Vector3.forward);
        ShipLayout.Frame();
        Assert.Same(Poster(1), PosterSelector.SelectedPoster);

        // Looking straight up hits no poster, and the miss clears the selection to null.
        ShipLayout.Look(new Vector3(-3f, 1.5f, 2f), Vector3.up);
        ShipLayout.Frame();
        Assert.Null(PosterSelector.SelectedPoster);
    }
}
