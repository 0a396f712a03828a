using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace TrollingFishing
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class TrollingFishingPlugin : BaseUnityPlugin
    {
        internal const string PluginGuid = "trollingfishing";
        internal const string PluginName = "Trolling Fishing";
        internal const string PluginVersion = "1.0.0";

        internal static ManualLogSource ModLogger;
        /// <summary>
        /// The lines that one fishing-rod cast throws. Below 2 the game casts its single line.
        /// </summary>
        internal static ConfigEntry<int> FishingLines;

        private void Awake()
        {
            ModLogger = Logger;
            FishingLines = Config.Bind("Fishing", "Lines", 3, "The lines that one fishing-rod cast throws.");
            // Applies every patch class of this assembly under this plug-in's GUID.
            new Harmony(PluginGuid).PatchAll(typeof(TrollingFishingPlugin).Assembly);
        }
    }
}
