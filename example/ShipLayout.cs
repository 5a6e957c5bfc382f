using System.Linq;
using CustomPosters;
using GameNetcodeStuff;
using moveposters;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

namespace example;

/// <summary>
/// The mod loader's and the host game's part: loads the plug-in, then the ship with its walls, its
/// four posters and its round, and plays the player's actions. The tests use the same layout.
/// </summary>
public static class ShipLayout
{
    /// <summary>Walls are on layer 8, in PosterSelector's raycast mask 2305; placeables on 26.</summary>
    public const int WallLayer = 8;

    // Each poster: position and rotation on the back wall (poster 1 leans out by 2 degrees), and its size.
    private static readonly (Vector3 Position, Vector3 Rotation, Vector3 Scale)[] Posters =
    {
        (new Vector3(-3f, 1.5f, 4.99f), new Vector3(2f, 180f, 0f), new Vector3(0.639f, 0.488f, 1f)),
        (new Vector3(-1f, 1.5f, 4.99f), new Vector3(0f, 180f, 0f), new Vector3(0.73f, 0.49f, 1f)),
        (new Vector3(1f, 1.5f, 4.99f), new Vector3(0f, 180f, 0f), new Vector3(0.749f, 1.054f, 1f)),
        (new Vector3(3f, 1.5f, 4.99f), new Vector3(0f, 180f, 0f), new Vector3(0.729f, 0.999f, 1f)),
    };

    private static GameObject? _ship;
    private static GameObject[] _posters = System.Array.Empty<GameObject>();
    private static GameObject? _round;
    private static Transform? _prefab;
    private static UnlockablesList _unlockables = new();

    public static Plugin Plugin { get; private set; } = null!;
    public static PlayerControllerB Player { get; private set; } = null!;
    public static ShipBuildModeManager BuildMode { get; private set; } = null!;

    /// <summary>What lives across ship loads: the plug-in, the network, the player, build mode and the game's assets.</summary>
    public static void Boot(bool client)
    {
        // The loader loads the plug-in's hard dependency first, then creates the plug-in.
        _ = typeof(PosterManager).Assembly;
        Plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();

        var network = new GameObject("NetworkManager").AddComponent<NetworkManager>();
        if (client)
            network.StartClient();
        else
            network.StartHost();

        var player = new GameObject("Player");
        Player = player.AddComponent<PlayerControllerB>();
        var camera = new GameObject("GameplayCamera");
        camera.transform.SetParent(player.transform, false);
        Player.gameplayCamera = camera.AddComponent<Camera>();
        new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>().localPlayerController = Player;

        BuildMode = new GameObject("ShipBuildModeManager").AddComponent<ShipBuildModeManager>();
        BuildMode.ghostObject = new GameObject("PlacementGhost").transform;

        BuildPaintingPrefab();
        _unlockables = new UnlockablesList();
        foreach (string name in new[] { "Cozy lights", "Television", "Record player" })
            _unlockables.unlockables.Add(new UnlockableItem { unlockableName = name, IsPlaceable = true, maxNumber = 1 });
    }

    /// <summary>An asset: kept out of the ship, its placement collider off until a copy is placed.</summary>
    private static void BuildPaintingPrefab()
    {
        var root = new GameObject("ClassicPaintingContainer");
        root.transform.position = new Vector3(0f, -100f, 0f);
        _prefab = root.transform;
        root.AddComponent<NetworkObject>();
        var parent = root.AddComponent<AutoParentToShip>();

        var cube = new GameObject("Cube");
        cube.transform.SetParent(root.transform, false);
        cube.AddComponent<MeshFilter>().sharedMesh = Quad("PaintingCube");
        cube.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material("PaintingMaterial") };
        cube.AddComponent<BoxCollider>();

        var placement = new GameObject("PlacementCollider");
        placement.transform.SetParent(root.transform, false);
        placement.transform.localPosition = new Vector3(0f, 0f, 0.1f);
        var placeable = placement.AddComponent<PlaceableShipObject>();
        placeable.placeObjectCollider = placement.AddComponent<BoxCollider>();
        placeable.placeObjectCollider.enabled = false;
        placeable.parentObject = parent;
        placeable.mainMesh = cube.GetComponent<MeshFilter>();
        placeable.mainTransform = cube.transform;
    }

    /// <summary>A 1 by 1 quad in the XY plane.</summary>
    private static Mesh Quad(string name) => new Mesh
    {
        name = name,
        vertices = new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f) },
        triangles = new[] { 0, 2, 1, 2, 3, 1 }
    };

    /// <summary>Loads the ship, starts the round, and lets CustomPosters place the four posters.</summary>
    public static void Load()
    {
        _ship = new GameObject("HangarShip");
        AddWall("BackWall", new Vector3(0f, 1.5f, 5.05f), new Vector3(10f, 3f, 0.1f));
        AddWall("LeftWall", new Vector3(-5.05f, 1.5f, 0f), new Vector3(0.1f, 3f, 10f));
        AddWall("RightWall", new Vector3(5.05f, 1.5f, 0f), new Vector3(0.1f, 3f, 10f));

        _posters = Enumerable.Range(1, Posters.Length).Select(number =>
        {
            var poster = new GameObject($"Poster{number}");
            poster.transform.SetParent(_ship.transform, false);
            poster.AddComponent<MeshFilter>().sharedMesh = Quad($"PosterMesh{number}");
            poster.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material($"PosterMaterial{number}") };
            poster.AddComponent<BoxCollider>().size = new Vector3(1f, 1f, 0.02f);
            return poster;
        }).ToArray();

        _round = new GameObject("StartOfRound");
        _round.AddComponent<StartOfRound>().unlockablesList = _unlockables;
        _round.SendMessage("Start");

        for (int i = 0; i < _posters.Length; i++)
            PosterManager.ApplyPosterTransform(_posters[i], Posters[i].Position, Posters[i].Rotation, Posters[i].Scale);
    }

    private static void AddWall(string name, Vector3 position, Vector3 size)
    {
        var wall = new GameObject(name) { layer = WallLayer };
        wall.transform.SetParent(_ship!.transform, false);
        wall.transform.localPosition = position;
        wall.AddComponent<BoxCollider>().size = size;
    }

    /// <summary>The ship and its round are destroyed.</summary>
    public static void Leave()
    {
        Object.Destroy(_round!);
        Object.Destroy(_ship!);
    }

    public static void Look(Vector3 position, Vector3 direction) =>
        Player.gameplayCamera!.transform.SetPositionAndRotation(position, LookRotation(direction));

    /// <summary>The rotation whose forward is the direction, with no roll.</summary>
    private static Quaternion LookRotation(Vector3 direction)
    {
        var d = direction.normalized;
        float yaw = System.MathF.Atan2(d.x, d.z) * 180f / System.MathF.PI;
        float pitch = -System.MathF.Asin(d.y) * 180f / System.MathF.PI;
        return Quaternion.Euler(pitch, yaw, 0f);
    }

    /// <summary>One frame: the engine sends Update to build mode and to the player.</summary>
    public static void Frame()
    {
        BuildMode.gameObject.SendMessage("Update");
        Player.gameObject.SendMessage("Update");
    }

    public static void Press(string key) => InputAction.Press($"<Keyboard>/{key}");

    /// <summary>A config value changed while running, as the configuration manager does.</summary>
    public static void Set(string section, string key, string value) =>
        Plugin.Config[section, key].SetSerializedValue(value);

    /// <summary>The posters of the ship loaded last; none once it is left.</summary>
    public static GameObject[] LivePosters() => _posters.Where(p => p != null).ToArray();

    /// <summary>The placeables made from the painting prefab, the prefab left out.</summary>
    public static PlaceableShipObject[] Shells() =>
        Resources.FindObjectsOfTypeAll<PlaceableShipObject>().Where(p => p.transform.parent != _prefab).ToArray();
}
