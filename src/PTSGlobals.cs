/*
 * Holds the version string and global static settings, all public and mutable, shared across the
 * game.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing.Security;

public class PTSGlobals {
    private static string __VERSION = "v1.32.2";

    /// <summary>
    /// Base64 text of the bytes that GooglePlayTangle.Data returns.
    /// </summary>
    public static string GooglePlayKey {
        get { return SSTools.GetBase64(GooglePlayTangle.Data()); }
    }

    public static string VERSION {
        get {
            // With Beta set this reads v1.32.2Beta; PrepareSaveData writes it into each save.
            return __VERSION + (Beta ? "Beta" : string.Empty);
        }
    }

    public static string PRIVACY_URL = "https://www.iubenda.com/privacy-policy/PRIVACY_POLICY_ID";

    public static bool IsLowMemory() {
        // A reported size of 0 or less is not treated as low memory; 512 MB or less, or
        // Force512MB, counts as low.
        return Force512MB || (SystemInfo.systemMemorySize > 0 && SystemInfo.systemMemorySize <= 512);
    }

    public static bool BillerReady = false;
    public static bool ShowFPS = false;
    public static bool Force512MB = false;
    public static bool GooglePlay = true;  // false if you use Amazon Apps Store instead
    public static bool Beta = false;  // adds "Beta" to version
    public static string NextLevelName = "Menu";

    public static int Special = 0;  // special vehicles reveal
}
