/*
 * Forwards messages to the plugin's BepInEx log source, silently dropping them while it is still
 * null.
 */
namespace ArtificerRework
{
    internal static class Log
    {
        public static void Info(string msg)  => ArtificerReworkPlugin.LogSource?.LogInfo(msg);
        public static void Warn(string msg)  => ArtificerReworkPlugin.LogSource?.LogWarning(msg);
        public static void Error(string msg) => ArtificerReworkPlugin.LogSource?.LogError(msg);
    }
}
