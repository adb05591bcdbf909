/*
 * Identity constants for the BepInPlugin attribute; the version mirrors BuildInfo.Version.
 */
namespace Wink;

public static class MyPluginInfo
{
    public const string PLUGIN_GUID = "Calsatro.Wink";
    public const string PLUGIN_NAME = "Wink";
    public const string PLUGIN_VERSION = BuildInfo.Version;
}
