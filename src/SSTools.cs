using System;
using System.Collections;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Shared helpers: callbacks, base64, MD5, the save's encryption, typed reads from dictionaries
/// (a missing key reads as 0, false or empty) and transform lookups.
/// </summary>
public static class SSTools {
    public delegate void Callback();
    public delegate void CallbackArg(object arg);

    public static string GetBase64(byte[] bytes) {
        return Convert.ToBase64String(bytes);
    }

    /// <summary>Null when the text is not base64.</summary>
    public static byte[] GetBytes(string base64) {
        try {
            return Convert.FromBase64String(base64);
        }
        catch (FormatException) {
            return null;
        }
    }

    public static byte[] GetMD5(string s) {
        return MD5.HashData(Encoding.UTF8.GetBytes(s));
    }

    /// <summary>AES with a key derived from the password and the given 16-byte IV; null on failure.</summary>
    public static string Encrypt(string s, string key, byte[] iv) {
        try {
            using (Aes aes = CreateAes(key, iv)) {
                byte[] plain = Encoding.UTF8.GetBytes(s);
                return GetBase64(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
            }
        }
        catch (Exception) {
            return null;
        }
    }

    /// <summary>Null when the text was not encrypted with this key and IV.</summary>
    public static string Decrypt(string s, string key, byte[] iv) {
        try {
            using (Aes aes = CreateAes(key, iv)) {
                byte[] cipher = Convert.FromBase64String(s);
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }
        catch (Exception) {
            return null;
        }
    }

    static Aes CreateAes(string key, byte[] iv) {
        Aes aes = Aes.Create();
        aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
        aes.IV = iv;
        return aes;
    }

    static object GetDictValue(string key, IDictionary dict) {
        return (dict != null && key != null && dict.Contains(key)) ? dict[key] : null;
    }

    // JSON numbers come as long or double, saved ones as int or float; all of them convert.
    public static int GetDictInt(string key, IDictionary dict) {
        object v = GetDictValue(key, dict);
        return (v is IConvertible && !(v is string)) ? Convert.ToInt32(v, CultureInfo.InvariantCulture) : 0;
    }

    public static float GetDictFloat(string key, IDictionary dict) {
        object v = GetDictValue(key, dict);
        return (v is IConvertible && !(v is string)) ? Convert.ToSingle(v, CultureInfo.InvariantCulture) : 0f;
    }

    public static bool GetDictBool(string key, IDictionary dict) {
        object v = GetDictValue(key, dict);
        if (v is bool) return (bool)v;
        return GetDictInt(key, dict) != 0;
    }

    public static string GetDictString(string key, IDictionary dict) {
        object v = GetDictValue(key, dict);
        return v == null ? string.Empty : Convert.ToString(v, CultureInfo.InvariantCulture);
    }

    /// <summary>The first child of that name, searched depth first through the whole tree when recursive.</summary>
    public static Transform FindChildTransform(string name, Transform parent, bool recursive = true) {
        for (int i = 0; i < parent.childCount; i++) {
            Transform child = parent.GetChild(i);
            if (child.name == name) return child;
            if (recursive) {
                Transform found = FindChildTransform(name, child, true);
                if (found != null) return found;
            }
        }
        return null;
    }

    public static bool IsParentTransform(Transform child, Transform parent) {
        for (Transform t = child.parent; t != null; t = t.parent) {
            if (t == parent) return true;
        }
        return false;
    }

    public static string GetDeviceDescription() {
        return SystemInfo.deviceModel + " (" + SystemInfo.operatingSystem + ")";
    }
}
