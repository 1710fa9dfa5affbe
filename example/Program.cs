/*
 * Runs the plug-in outside the game, with the config folder taken from the first argument or from
 * BepInEx/config under the working directory. It loads the plug-in, then builds a local player and
 * a HUD whose crosshair starts with a sprite named "crosshair". It then runs a frame every 100 ms
 * until a line arrives on standard input. Each frame runs queued cross-thread calls before the
 * HUD's Update, and a frame's description is printed only when it differs from the last printed
 * one.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using BepInEx;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Plays the loader's and the game's part: loads the plug-in, makes a HUD and runs frames until a
    /// line is read on standard input.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            Paths.ConfigPath = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine("BepInEx", "config"));
            Directory.CreateDirectory(Paths.ConfigPath);
            Console.WriteLine($"config file: {Path.Combine(Paths.ConfigPath, "seltetor.CrosshairChanger.cfg")}");

            var loader = new GameObject("BepInEx_Manager");
            loader.AddComponent<CrosshairChanger.Plugin>();
            // Awake is sent by hand because the stub's AddComponent runs none, and the plug-in is
            // woken before the HUD is made.
            loader.SendMessage("Awake");

            Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
            var crosshair = new GameObject("crosshair").AddComponent<Image>();
            crosshair.sprite = new Sprite { name = "crosshair" };
            var hud = new GameObject("hud").AddComponent<Hud>();
            hud.m_crosshair = crosshair;
            hud.gameObject.SendMessage("Awake");

            string shown = null;
            string Frame()
            {
                ThreadingHelper.DrainQueue();
                hud.gameObject.SendMessage("Update");
                return $"crosshair: sprite={crosshair.sprite?.name} color={crosshair.color} scale={crosshair.transform.localScale}";
            }

            var input = Task.Run(Console.ReadLine);
            do
            {
                string line = Frame();
                if (line != shown)
                {
                    Console.WriteLine(shown = line);
                }
                Thread.Sleep(100);
            }
            while (!input.IsCompleted);

            // The last frame is printed whether or not it changed, so the crosshair's state after
            // OnDestroy is always shown.
            loader.SendMessage("OnDestroy");
            Console.WriteLine(Frame());
        }
    }
}
