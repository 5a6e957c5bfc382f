/*
 * Acts as the BepInEx entry point. Awake stores the logger and instance, binds config, and applies
 * every attribute-based Harmony patch in the assembly. Each log helper writes only when its
 * level's config toggle is on, so PosterConfig must be initialized before any helper is called.
 * The Harmony instance is kept so PosterPatches can add runtime patches and Unpatch can remove
 * only patches made under this plugin's id.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

namespace moveposters;

[BepInPlugin(MyPluginInfo.PLUGIN_GUID, MyPluginInfo.PLUGIN_NAME, MyPluginInfo.PLUGIN_VERSION)]
[BepInDependency("CustomPosters", BepInDependency.DependencyFlags.HardDependency)]
public class Plugin : BaseUnityPlugin
{
    public static Plugin Instance { get; private set; } = null!;
    internal new static ManualLogSource Logger { get; private set; } = null!;
    internal static Harmony? Harmony { get; set; }

    private void Awake()
    {
        // Logger must be set before any Log helper runs, since every helper writes through it.
        Logger = base.Logger;
        Instance = this;
        // This must come before the first LogInfo, because the log helpers read their toggles from
        // PosterConfig.
        PosterConfig.Initialize(Config);

        LogInfo("Plugin Awake.");

        Patch();

        LogInfo($"{MyPluginInfo.PLUGIN_GUID} v{MyPluginInfo.PLUGIN_VERSION} has loaded!");
    }

    /// <summary>
    /// Each helper drops the message when its config toggle is false.
    /// </summary>
    internal static void LogError(object data)
    {
        if (PosterConfig.LogErrors.Value)
        {
            Logger.LogError(data);
        }
    }
    internal static void LogWarning(object data)
    {
        if (PosterConfig.LogWarnings.Value)
        {
            Logger.LogWarning(data);
        }
    }
    internal static void LogInfo(object data)
    {
        if (PosterConfig.LogInfo.Value)
        {
            Logger.LogInfo(data);
        }
    }
    internal static void LogDebug(object data)
    {
        if (PosterConfig.LogDebugs.Value)
        {
            Logger.LogDebug(data);
        }
    }
    internal static void Patch()
    {
        // ??= reuses any existing instance, so repeated Patch calls share one Harmony id.
        Harmony ??= new Harmony(MyPluginInfo.PLUGIN_GUID);

        LogDebug("Patching...");

        Harmony.PatchAll();

        LogDebug("Finished patching!");
    }

    internal static void Unpatch()
    {
        LogDebug("Unpatching...");

        // Passing this instance's id limits removal to patches made under it; when Harmony is
        // still null the call is skipped.
        Harmony?.UnpatchAll(Harmony.Id);

        LogDebug("Finished unpatching!");
    }
}
