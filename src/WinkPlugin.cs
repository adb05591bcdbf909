using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace Wink;

[BepInPlugin(MyPluginInfo.PLUGIN_GUID, MyPluginInfo.PLUGIN_NAME, MyPluginInfo.PLUGIN_VERSION)]
public class WinkPlugin : BaseUnityPlugin
{
    internal static new ManualLogSource Log { get; private set; }

    private void Awake()
    {
        Log = Logger;

        // Move to root and keep it out of scene saves and the hierarchy.
        gameObject.transform.parent = null;
        // The plugin object is kept out of scene saves and the hierarchy so it survives scene
        // loads.
        gameObject.hideFlags = HideFlags.HideAndDontSave;

        WinkConfig.Init(Config);
        // Config has to be bound first, because the patches read its entries.
        new Harmony(MyPluginInfo.PLUGIN_GUID).PatchAll();

        Logger.LogInfo($"{MyPluginInfo.PLUGIN_NAME} v{BuildInfo.Version} loaded");
    }
}
