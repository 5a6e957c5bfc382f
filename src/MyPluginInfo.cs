/*
 * Holds the plug-in's GUID, name and version as compile-time constants.
 */
namespace moveposters
{
    public static class MyPluginInfo
    {
        public const string PLUGIN_GUID = "moveposters";
        public const string PLUGIN_NAME = "moveposters";
        public const string PLUGIN_VERSION = "1.0.0";
    }
}
