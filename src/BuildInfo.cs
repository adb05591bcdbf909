/*
 * Holds the version string that the plugin's metadata reuses.
 */
namespace Wink;

internal static class BuildInfo
{
    public const string Version = "1.0.3";
}
