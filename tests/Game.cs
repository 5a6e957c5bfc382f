using System;
using System.IO;
using System.Text;
using example;
using moveposters;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace moveposters.Tests;

/// <summary>
/// The plug-in keeps process-wide state, so it is loaded once, as the example host loads it, with a
/// .cfg file already on disk; the console, where the plug-in logs, is captured.
/// </summary>
public sealed class Game
{
    public const string ConfigPath = "BepInEx/config/moveposters.cfg";

    private static readonly StringWriter Console = new();

    public Game()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath)!);
        File.WriteAllText(ConfigPath,
            "[Logging]\nLogInfo = true\n[Poster Shell Dimensions]\nPoster2 Height = 600\n[Poster Original Tilt]\nPoster4 Tilt X = 5\n");
        System.Console.SetOut(Console);
        ShipLayout.Boot(client: false);
        ShipLayout.Load();
    }

    public static string Log => Console.ToString();

    /// <summary>A new ship and an empty log.</summary>
    public static void Reload()
    {
        ShipLayout.Leave();
        ShipLayout.Load();
        Console.GetStringBuilder().Clear();
    }

    public static GameObject Poster(int index) => PosterFeature.GetPoster(index)!;
    public static GameObject Shell(int index) => PosterFeature.GetShell(index)!;
    public static BoxCollider Collider(int index) =>
        (BoxCollider)Shell(index).GetComponentInChildren<PlaceableShipObject>()!.placeObjectCollider!;

    public static void AssertNear(Vector3 expected, Vector3 actual) =>
        Assert.True((expected - actual).magnitude < 1e-3f, $"expected {expected}, got {actual}");
}

[CollectionDefinition("Game")]
public sealed class GameCollection : ICollectionFixture<Game>
{
}
