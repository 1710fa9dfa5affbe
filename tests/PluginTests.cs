/*
 * Tests the plug-in against the stub loader and game. A static constructor captures console output
 * and points the config folder at a fresh temporary directory. It seeds the config file with a
 * size of 2.5, loads the plug-in and records the file as first saved, then builds the local player
 * and a shared HUD. Each test rewrites the config file through Edit, which keeps draining queued
 * calls and sending Update until its condition holds. This lets an edit take effect whether it is
 * applied at once or handed over to the main thread.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace CrosshairChanger.Tests
{
    /// <summary>
    /// Loads the plug-in once, as the loader does, with a HUD for the local player; each test sets
    /// the entries it needs itself, so the order of the tests does not matter.
    /// </summary>
    public class PluginTests
    {
        private static readonly string _configFile;
        private static readonly string _firstSave;
        private static readonly StringWriter _log = new StringWriter();
        private static readonly GameObject _loader = new GameObject();
        private static readonly Sprite _gameSprite = new Sprite { name = "crosshair" };
        private static readonly MethodInfo _updateCrosshair = typeof(Hud).GetMethod("UpdateCrosshair", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly Hud _hud;

        static PluginTests()
        {
            // Output is captured because the stub logger writes to the console, and the tests
            // search that text for the plug-in's messages.
            Console.SetOut(_log);
            Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
            _configFile = Path.Combine(Paths.ConfigPath, "seltetor.CrosshairChanger.cfg");
            // The seeded 2.5 differs from whatever default the entry has, so Job1 finding it in
            // the first save shows that binding took the file's value.
            File.WriteAllText(_configFile, "[General]\nCrosshair Size = 2.5\n");
            _loader.AddComponent<Plugin>();
            _loader.SendMessage("Awake");
            // Read right after Awake and before any test edits the file, so it holds only what
            // loading wrote.
            _firstSave = File.ReadAllText(_configFile);
            Player.m_localPlayer = new GameObject().AddComponent<Player>();
            _hud = MakeHud(true);
        }

        private static Hud MakeHud(bool withCrosshair)
        {
            var hud = new GameObject().AddComponent<Hud>();
            if (withCrosshair)
            {
                hud.m_crosshair = new GameObject().AddComponent<Image>();
                hud.m_crosshair.sprite = _gameSprite;
            }
            hud.gameObject.SendMessage("Awake");
            return hud;
        }

        private static Image Crosshair => _hud.m_crosshair;

        /// <summary>
        /// Writes entries into the config file and runs frames until the condition holds or ten seconds pass.
        /// </summary>
        private static void Edit(string entries, Func<bool> until)
        {
            File.WriteAllText(_configFile, "[General]\n" + entries + "\n");
            DateTime stop = DateTime.UtcNow.AddSeconds(10);
            do
            {
                // Queued calls run before Update, so a change handed to the main thread is in
                // place for the same frame's crosshair update.
                Thread.Sleep(20);
                ThreadingHelper.DrainQueue();
                _hud.gameObject.SendMessage("Update");
            }
            while (!until() && DateTime.UtcNow < stop);
            // The condition is checked once more so that a timeout fails with the entries that
            // were never applied.
            Assert.True(until(), "not reached: " + entries);
        }

        [Fact]
        public void Job1_LoadBindsTakesFileValuesAndPatches()
        {
            Assert.Contains("Crosshair Color = ", _firstSave);
            Assert.Contains("Crosshair Size = 2.5", _firstSave);
            Assert.Contains("Crosshair Option = Default", _firstSave);
            // A non-empty postfix list on UpdateCrosshair shows that loading the plug-in patched
            // it.
            Assert.NotEmpty(Harmony.GetPatchInfo(_updateCrosshair).Postfixes);
        }

        [Fact]
        public void Job2_NewHudShowsTheChosenSprite()
        {
            Edit("Crosshair Option = Biohazard", () => Crosshair.sprite.name == "crosshairs_03");
            Assert.Equal("crosshairs_03", MakeHud(true).m_crosshair.sprite.name);
        }

        [Fact]
        public void Job2_UnlistedOptionKeepsTheSpriteAndDefaultRestoresTheGames()
        {
            Edit("Crosshair Option = Eye", () => Crosshair.sprite.name == "crosshairs_10");
            // Enum.Parse accepts "99" as a number, so it does not throw but gives an unlisted
            // option; the size change in the same edit is what signals that the edit was read,
            // after which the sprite must still be crosshairs_10.
            Edit("Crosshair Option = 99\nCrosshair Size = 0.5", () => Crosshair.transform.localScale.x == 0.5f);
            Assert.Equal("crosshairs_10", Crosshair.sprite.name);
            // A HUD made while the option is unlisted keeps the game's own sprite object.
            Assert.Same(_gameSprite, MakeHud(true).m_crosshair.sprite);
            // Default is set last so the shared HUD returns to the game's sprite for the tests
            // that follow.
            Edit("Crosshair Option = Default", () => Crosshair.sprite == _gameSprite);
        }

        [Fact]
        public void Job2_HudWithoutCrosshairOrDestroyedIsLeftAlone()
        {
            Edit("Crosshair Option = Radiation", () => Crosshair.sprite.name == "crosshairs_12");
            MakeHud(false);
            Hud gone = MakeHud(true);
            // Both the image and the HUD are destroyed, so they compare equal to null; the log
            // length taken next limits the check to output from the following edit.
            UnityEngine.Object.Destroy(gone.m_crosshair);
            UnityEngine.Object.Destroy(gone);
            int seen = _log.ToString().Length;
            Edit("Crosshair Option = Circle", () => Crosshair.sprite.name == "crosshairs_05");
            Assert.DoesNotContain("There was an issue", _log.ToString().Substring(seen));
        }

        [Fact]
        public void Job3_LocalPlayerTakesColourAndSizeOtherPlayersDoNot()
        {
            Edit("Crosshair Color = 1, 0, 0, 1\nCrosshair Size = 2", () => Crosshair.color.Equals(new Color(1f, 0f, 0f)) && Crosshair.transform.localScale.Equals(new Vector3(2f, 2f)));
            // Scale is set to 7 before calling UpdateCrosshair with another player, so a white
            // colour (the game's reset) and a scale still at 7 show that the postfix changed
            // nothing for that player.
            Crosshair.transform.localScale = new Vector3(7f, 7f, 7f);
            _updateCrosshair.Invoke(_hud, new object[] { new GameObject().AddComponent<Player>(), 0f });
            Assert.Equal(new Color(1f, 1f, 1f), Crosshair.color);
            Assert.Equal(new Vector3(7f, 7f, 7f), Crosshair.transform.localScale);
        }

        [Fact]
        public void Job4_EditAfterGarbageCollectionIsApplied()
        {
            Edit("Crosshair Option = Eye", () => Crosshair.sprite.name == "crosshairs_10");
            // A full collection with finalizers runs between two edits, so the second edit passes
            // only if whatever picks up edits survives garbage collection.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Edit("Crosshair Option = Compress", () => Crosshair.sprite.name == "crosshairs_07");
        }

        [Fact]
        public void Job4_SizeIsClampedAndMalformedEntryIsLogged()
        {
            // Size 9 must end as a scale of 5, so the condition holds only once clamping has been
            // applied.
            Edit("Crosshair Size = 9", () => Crosshair.transform.localScale.x == 5f);
            int seen = _log.ToString().Length;
            // The misspelt name makes Enum.Parse throw in the stub, so the edit waits for the
            // plug-in's error message instead of a sprite change.
            Edit("Crosshair Option = Bulseye", () => _log.ToString().Substring(seen).Contains("Please check your config entries for spelling and format!"));
            Assert.Contains("[Error  :CrosshairChanger] There was an issue loading your seltetor.CrosshairChanger.cfg", _log.ToString().Substring(seen));
            // A valid edit after the failure shows that the file is still read.
            Edit("Crosshair Option = Ellipsis", () => Crosshair.sprite.name == "crosshairs_09");
        }

        [Fact]
        public void Job5_OnDestroyLeavesTheGamesColour()
        {
            try
            {
                _loader.SendMessage("OnDestroy");
                _hud.gameObject.SendMessage("Update");
                Assert.Equal(new Color(1f, 1f, 1f), Crosshair.color);
            }
            finally
            {
                // OnDestroy went to the shared loader, so patching the assembly again under the
                // plug-in's GUID keeps the postfix in place for any test that runs after this one.
                new Harmony("seltetor.CrosshairChanger").PatchAll(typeof(Plugin).Assembly);
            }
        }
    }
}
