/*
 * Static pass-throughs to Plugin's shared log source, so any class can log under the plugin's name
 * without holding the logger itself.
 */
namespace CrosshairChanger.Utils
{
    public class Logging
    {
        public static void LogDebug(string debug)
        {
            Plugin.CCLogger.LogDebug(debug);
        }
        public static void LogInfo(string info)
        {
            Plugin.CCLogger.LogInfo(info);
        }
        public static void LogWarning(string warning)
        {
            Plugin.CCLogger.LogWarning(warning);
        }
        public static void LogError(string error)
        {
            Plugin.CCLogger.LogError(error);
        }
    }
}
