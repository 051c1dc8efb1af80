// Stand-in for Fabric Crashlytics, written from the game's calls (namespaces Fabric and Fabric.Crashlytics).
namespace Fabric.Crashlytics
{
    public class Crashlytics
    {
        public static bool debugMode;

        public static void SetDebugMode(bool p_debugMode) { debugMode = p_debugMode; }
    }
}
