/*
 * Loads the custom crosshair sprites from an asset bundle embedded in the plugin assembly and
 * keeps them in static fields that Plugin's Hud patch assigns to the crosshair image. Init must
 * run before any Hud.Awake prefix reads these fields, which Plugin.Awake ensures by calling it
 * before patching.
 */
using System.Linq;
using UnityEngine;

namespace CrosshairChanger.Utils
{
    public class CrosshairSetup
    {
        private static AssetBundle crosshairBundle;
        /// <summary>
        /// The numbered fields follow the asset file numbers, not the enum order. Plugin's switch
        /// pairs them by name, so Radiation, for example, uses _crosshair12.
        /// </summary>
        public static Sprite _crosshair01;
        public static Sprite _crosshair02;
        public static Sprite _crosshair03;
        public static Sprite _crosshair04;
        public static Sprite _crosshair05;
        public static Sprite _crosshair06;
        public static Sprite _crosshair07;
        public static Sprite _crosshair08;
        public static Sprite _crosshair09;
        public static Sprite _crosshair10;
        public static Sprite _crosshair11;
        public static Sprite _crosshair12;

        public static void Init()
        {
            crosshairBundle = GetAssetBundleFromResources("crosshairsbundle");

            // Unity's LoadAsset returns null when the path is not in the bundle, so a missing
            // asset leaves that field null instead of throwing.
            _crosshair01 = crosshairBundle.LoadAsset<Sprite>("Assets/CustomAssets/CustomCrosshairs/crosshairs_01.png");
            _crosshair02 = crosshairBundle.LoadAsset<Sprite>("Assets/CustomAssets/CustomCrosshairs/crosshairs_02.png");
            _crosshair03 = crosshairBundle.LoadAsset<Sprite>("Assets/CustomAssets/CustomCrosshairs/crosshairs_03.png");
            _crosshair04 = crosshairBundle.LoadAsset<Sprite>("Assets/CustomAssets/CustomCrosshairs/crosshairs_04.png");
            _crosshair05 = crosshairBundle.LoadAsset<Sprite>("Assets/CustomAssets/CustomCrosshairs/crosshairs_05.png");
            _crosshair06 = crosshairBundle.LoadAsset<Sprite>("Assets/CustomAssets/CustomCrosshairs/crosshairs_06.png");
            _crosshair07 = crosshairBundle.LoadAsset<Sprite>("Assets/CustomAssets/CustomCrosshairs/crosshairs_07.png");
            _crosshair08 = crosshairBundle.LoadAsset<Sprite>("Assets/CustomAssets/CustomCrosshairs/crosshairs_08.png");
            _crosshair09 = crosshairBundle.LoadAsset<Sprite>("Assets/CustomAssets/CustomCrosshairs/crosshairs_09.png");
            _crosshair10 = crosshairBundle.LoadAsset<Sprite>("Assets/CustomAssets/CustomCrosshairs/crosshairs_10.png");
            _crosshair11 = crosshairBundle.LoadAsset<Sprite>("Assets/CustomAssets/CustomCrosshairs/crosshairs_11.png");
            _crosshair12 = crosshairBundle.LoadAsset<Sprite>("Assets/CustomAssets/CustomCrosshairs/crosshairs_12.png");
        }

        private static AssetBundle GetAssetBundleFromResources(string filename)
        {
            var execAssembly = System.Reflection.Assembly.GetExecutingAssembly();

            // Matches by suffix against the embedded resource names. Single throws when no name or
            // more than one name ends with the file name, which stops Init and the rest of
            // Plugin.Awake.
            var resourceName = execAssembly.GetManifestResourceNames().Single(str => str.EndsWith(filename));

            // The using block disposes the resource stream as soon as LoadFromStream returns.
            using (var stream = execAssembly.GetManifestResourceStream(resourceName))
            {
                return AssetBundle.LoadFromStream(stream);
            }
        }
    }
}
