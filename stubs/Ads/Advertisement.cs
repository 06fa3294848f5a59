// Stand-in for Unity Ads (UnityEngine.Advertisements): not supported on this platform.
namespace UnityEngine.Advertisements {
    public static class Advertisement {
        public static bool isSupported {
            get { return false; }
        }
    }
}
