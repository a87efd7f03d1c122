/*
 * Holds the plugin's identifier, name and version as compile-time string constants.
 */
namespace act2arena;

public static class PluginInfo
{
    public const string PLUGIN_GUID = "act2arena";
    public const string PLUGIN_NAME = "act2arena";
    public const string PLUGIN_VERSION = "1.0.0";
}
