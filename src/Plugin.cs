/*
 * Lets the player restyle the local player's HUD crosshair. Awake binds color, size and sprite
 * entries in the plugin's config, patches the game's Hud with Harmony, and starts a file watcher
 * that reloads the config when the file changes on disk. CrosshairSetup.Init runs before PatchAll
 * because the Hud.Awake prefix reads the loaded sprites. Color and size are reapplied on every
 * UpdateCrosshair call, so new values show on the next update. The sprite is set once in Hud.Awake
 * and afterwards only when the selection entry raises SettingChanged.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace CrosshairChanger
{
    [BepInPlugin(modGUID, modName, modVersion)]
    public class Plugin : BaseUnityPlugin
    {
        private const string modGUID = "seltetor.CrosshairChanger";
        public const string modName = "CrosshairChanger";
        public const string modAuthor = "seltetor";
        public const string modVersion = "1.0.2";
        /// <summary>
        /// Name of the file the watcher filters on; it matches the GUID-named file BepInEx uses for
        /// this plugin's Config.
        /// </summary>
        private static string configFileName = modGUID + ".cfg";
        private static string configFileFullPath = BepInEx.Paths.ConfigPath + Path.DirectorySeparatorChar + configFileName;
        /// <summary>
        /// Shared log source; the Utils.Logging wrappers write through it.
        /// </summary>
        public static readonly BepInEx.Logging.ManualLogSource CCLogger = BepInEx.Logging.Logger.CreateLogSource(modName);

        /// <summary>
        /// Created with the GUID as its id so OnDestroy can remove exactly these patches.
        /// </summary>
        private static readonly Harmony _harmony = new Harmony(modGUID);

        /// <summary>
        /// These three entries are assigned in Awake and read by the patches, so they are null
        /// until Awake has run.
        /// </summary>
        private static ConfigEntry<Color> _crosshairColor;
        private static ConfigEntry<float> _crosshairSize;
        private static ConfigEntry<Utils.CrosshairSelection> _crosshairSelection;
        // Holds the watcher so a garbage collection does not end the live reload.
        private static FileSystemWatcher _configWatcher;


        private void ConfigWatcher()
        {
            // The filter is the bare file name, so only events for that name reach
            // OnConfigChanged.
            var watcher = new FileSystemWatcher(BepInEx.Paths.ConfigPath, configFileName);
            watcher.Changed += OnConfigChanged;
            watcher.Created += OnConfigChanged;
            watcher.Renamed += OnConfigChanged;
            // With subdirectories included, a same-named file in a subfolder also raises events;
            // the handler still checks and reloads only the top-level file.
            watcher.IncludeSubdirectories = true;
            // Routes the handlers through BepInEx's threading helper instead of a thread-pool
            // thread, since a reload can end in SettingChanged handlers that set Unity sprites.
            watcher.SynchronizingObject = ThreadingHelper.SynchronizingObject;
            watcher.EnableRaisingEvents = true;
            _configWatcher = watcher;
        }

        /// <summary>
        /// Skips the reload when the file is gone, for example after a delete or mid-rename. Any
        /// exception from Reload is logged instead of escaping the watcher callback.
        /// </summary>
        private void OnConfigChanged(object sender, FileSystemEventArgs e)
        {
            if (File.Exists(configFileFullPath))
            {
                try
                {
                    Utils.Logging.LogDebug("OnConfigChanged called..");
                    Config.Reload();
                }
                catch
                {
                    Utils.Logging.LogError($"There was an issue loading your {configFileName}");
                    Utils.Logging.LogError("Please check your config entries for spelling and format!");
                }
            }
        }

        public void Awake()
        {
            // Every assignment to an entry writes the file at once, which also wakes the watcher
            // and reloads the values just written.
            Config.SaveOnConfigSet = true;
            
            // Init crosshairs
            Utils.CrosshairSetup.Init();

            // Crosshair config
            _crosshairColor = Config.Bind("General", "Crosshair Color", new Color(255f, 255f, 255f), new ConfigDescription("Crosshair color."));
            // Values outside 0.1 to 5 are clamped into that range by the acceptable-value range.
            _crosshairSize = Config.Bind("General", "Crosshair Size", 1.5f, new ConfigDescription("Crosshair size.", new AcceptableValueRange<float>(0.1f, 5f)));
            // Default keeps the game's own sprite, found by name in the Awake prefix.
            _crosshairSelection = Config.Bind("General", "Crosshair Option", Utils.CrosshairSelection.Default, new ConfigDescription("Custom crosshairs."));

            // Patch Harmony
            // Applies every [HarmonyPatch] class in this assembly, including CrosshairPatch.
            _harmony.PatchAll(Assembly.GetExecutingAssembly());

            // Watch config file for changes
            ConfigWatcher();
        }

        private void OnDestroy()
        {
            // Unpatch Harmony
            _harmony.UnpatchAll(modGUID);
        }


        /// <summary>
        /// Nested in Plugin so its static methods can read the private config entries.
        /// </summary>
        [HarmonyPatch]
        public static class CrosshairPatch
        {
            [HarmonyPostfix]
            [HarmonyPatch(typeof(Hud), "UpdateCrosshair")]
            public static void HudUpdateCrosshair_Postfix(Hud __instance, Player player)
            {
                // Other players' updates and a Hud with no crosshair image are left unchanged.
                if (player != Player.m_localPlayer || __instance.m_crosshair == null)
                {
                    return;
                }
                __instance.m_crosshair.color = _crosshairColor.Value;
                // Example: a size of 1.5 gives a localScale of (1.5, 1.5, 0), since the
                // two-argument Vector3 constructor sets z to 0.
                __instance.m_crosshair.transform.localScale = new Vector3(_crosshairSize.Value, _crosshairSize.Value);
            }

            [HarmonyPrefix]
            [HarmonyPatch(typeof(Hud), "Awake")]
            public static bool HudAwake_Prefix(Hud __instance)
            {
                // Returning false from a Harmony prefix makes Harmony skip the original Hud.Awake
                // for this instance.
                if (__instance.m_crosshair == null)
                {
                    return false;
                }

                // Searches every loaded Sprite for the one named "crosshair" before any custom
                // sprite is applied. If none is found, FirstOrDefault yields null, and selecting
                // Default then assigns null.
                Sprite defaultCrosshair = Resources
                    .FindObjectsOfTypeAll<Sprite>()
                    .FirstOrDefault(x => x.name == "crosshair");

                // Reapplies the sprite whenever the selection entry changes, including after a
                // reload picked up by the watcher. The lambda captures this Hud and the default
                // sprite found above, and removes itself once this Hud is destroyed.
                System.EventHandler onSelectionChanged = null;
                onSelectionChanged = (sender, args) =>
                {
                    // Unity's overloaded == reports a destroyed Hud as null, so this branch
                    // detaches the handler once the Hud is gone.
                    if (__instance == null)
                    {
                        _crosshairSelection.SettingChanged -= onSelectionChanged;
                        return;
                    }
                    Image crosshairImage = __instance.m_crosshair.gameObject.GetComponent<Image>();

                    // Each named enum value has its own arm, for example Eye gives _crosshair10.
                    // The discard arm applies only to a value outside the enum and keeps the
                    // current sprite.
                    crosshairImage.sprite = _crosshairSelection.Value switch
                    {
                        Utils.CrosshairSelection.Crosshair1 => Utils.CrosshairSetup._crosshair01,
                        Utils.CrosshairSelection.ArrowsToEye => Utils.CrosshairSetup._crosshair02,
                        Utils.CrosshairSelection.Biohazard => Utils.CrosshairSetup._crosshair03,
                        Utils.CrosshairSelection.Bullseye => Utils.CrosshairSetup._crosshair04,
                        Utils.CrosshairSelection.Circle => Utils.CrosshairSetup._crosshair05,
                        Utils.CrosshairSelection.CodeCommit => Utils.CrosshairSetup._crosshair06,
                        Utils.CrosshairSelection.Compress => Utils.CrosshairSetup._crosshair07,
                        Utils.CrosshairSelection.Crosshair2 => Utils.CrosshairSetup._crosshair08,
                        Utils.CrosshairSelection.Ellipsis => Utils.CrosshairSetup._crosshair09,
                        Utils.CrosshairSelection.Eye => Utils.CrosshairSetup._crosshair10,
                        Utils.CrosshairSelection.Crosshair3 => Utils.CrosshairSetup._crosshair11,
                        Utils.CrosshairSelection.Radiation => Utils.CrosshairSetup._crosshair12,
                        Utils.CrosshairSelection.Default => defaultCrosshair,
                        _ => __instance.m_crosshair.gameObject.GetComponent<Image>().sprite
                    };
                };
                // Registered before the first assignment below, so a change made from here on also
                // reaches this Hud.
                _crosshairSelection.SettingChanged += onSelectionChanged;

                // Applies the stored selection once now, because SettingChanged fires only on
                // later changes.
                Image crosshairImage = __instance.m_crosshair.gameObject.GetComponent<Image>();

                crosshairImage.sprite = _crosshairSelection.Value switch
                {
                    Utils.CrosshairSelection.Crosshair1 => Utils.CrosshairSetup._crosshair01,
                    Utils.CrosshairSelection.ArrowsToEye => Utils.CrosshairSetup._crosshair02,
                    Utils.CrosshairSelection.Biohazard => Utils.CrosshairSetup._crosshair03,
                    Utils.CrosshairSelection.Bullseye => Utils.CrosshairSetup._crosshair04,
                    Utils.CrosshairSelection.Circle => Utils.CrosshairSetup._crosshair05,
                    Utils.CrosshairSelection.CodeCommit => Utils.CrosshairSetup._crosshair06,
                    Utils.CrosshairSelection.Compress => Utils.CrosshairSetup._crosshair07,
                    Utils.CrosshairSelection.Crosshair2 => Utils.CrosshairSetup._crosshair08,
                    Utils.CrosshairSelection.Ellipsis => Utils.CrosshairSetup._crosshair09,
                    Utils.CrosshairSelection.Eye => Utils.CrosshairSetup._crosshair10,
                    Utils.CrosshairSelection.Crosshair3 => Utils.CrosshairSetup._crosshair11,
                    Utils.CrosshairSelection.Radiation => Utils.CrosshairSetup._crosshair12,
                    Utils.CrosshairSelection.Default => defaultCrosshair,
                    _ => __instance.m_crosshair.gameObject.GetComponent<Image>().sprite
                };

                // Lets the original Hud.Awake run after the sprite is set.
                return true;
            }
        }
    }
}
