// Stand-in for the Unity engine's runtime services (Application, Screen, QualitySettings, Time,
// Input, Debug, Mathf, Random, SystemInfo): values the Host sets, a clock the Host advances, a seeded random.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine {
    public enum KeyCode {
        Backspace = 8,
        Escape = 27,
        Space = 32
    }

    public enum ThreadPriority {
        Low = 0
    }

    public static class SleepTimeout {
        public const int NeverSleep = -1;
    }

    public static class Application {
        public static int targetFrameRate { get; set; }
        public static ThreadPriority backgroundLoadingPriority { get; set; }
        public static string persistentDataPath { get; internal set; } = Path.Combine(Path.GetTempPath(), "game-data");

        public static void Quit() {
            Debug.Log("[Host] quit");
            // Only records the request in this stub, where Unity would close the player.
            Host.QuitRequested = true;
        }

        public static void OpenURL(string url) {
            Debug.Log("[Host] open " + url);
            Host.OpenedURL = url;
        }

        public static AsyncOperation LoadLevelAsync(string name) {
            return SceneManagement.SceneManager.LoadSceneAsync(name);
        }
    }

    public static class Screen {
        public static int width { get; internal set; }
        public static int height { get; internal set; }
        public static int sleepTimeout { get; set; }

        /// <summary>
        /// The fullscreen argument is ignored in this stub, unlike Unity, which switches the window
        /// mode.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) {
            Screen.width = width;
            Screen.height = height;
        }

        internal static void Reset() {
            width = 1920;
            height = 1080;
        }

        static Screen() {
            Reset();
        }
    }

    public static class QualitySettings {
        internal static int Level = 1;

        public static void SetQualityLevel(int index, bool applyExpensiveChanges) {
            // Only the index is kept in this stub; Unity applies that level's settings.
            Level = index;
        }
    }

    public static class Time {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Input {
        public static Vector3 acceleration { get; internal set; }

        public static bool GetKeyDown(KeyCode key) {
            return Host.KeysDown.Contains(key);
        }
    }

    public static class Debug {
        public static void Log(object message) {
            Console.WriteLine(message);
        }

        public static void LogError(object message) {
            Console.Error.WriteLine(message);
        }
    }

    public static class Mathf {
        public const float Deg2Rad = 0.017453292f;

        public static float Abs(float f) {
            return Math.Abs(f);
        }

        public static float Sin(float f) {
            return (float)Math.Sin(f);
        }

        public static float Lerp(float a, float b, float t) {
            return a + (b - a) * Clamp01(t);
        }

        public static float Clamp(float value, float min, float max) {
            return Math.Clamp(value, min, max);
        }

        public static int RoundToInt(float f) {
            return (int)Math.Round(f);
        }

        public static int CeilToInt(float f) {
            return (int)Math.Ceiling(f);
        }

        public static int Clamp(int value, int min, int max) {
            return Math.Clamp(value, min, max);
        }

        public static float Clamp01(float value) {
            return Math.Clamp(value, 0f, 1f);
        }

        public static float MoveTowards(float current, float target, float maxDelta) {
            if (Math.Abs(target - current) <= maxDelta) return target;
            return current + Math.Sign(target - current) * maxDelta;
        }
    }

    public static class Random {
        static System.Random _random = new System.Random(0);

        public static void InitState(int seed) {
            _random = new System.Random(seed);
        }

        /// <summary>0 to 1.</summary>
        public static float value {
            // Never gives exactly 1 in this stub, because NextDouble excludes 1; Unity's value can
            // be 1.
            get { return (float)_random.NextDouble(); }
        }

        /// <summary>The maximum is excluded.</summary>
        public static int Range(int min, int max) {
            return max <= min ? min : _random.Next(min, max);
        }
    }

    public static class SystemInfo {
        public static string deviceUniqueIdentifier { get; internal set; }
        public static int systemMemorySize { get; internal set; }
        public static string deviceModel { get { return Environment.MachineName; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }

        // Stable for the machine, as the engine's is for a device.
        internal static void Reset() {
            string id = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
            deviceUniqueIdentifier = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(id))).ToLowerInvariant();
            // A fixed 4096 in this stub, where Unity reports the device's memory in megabytes.
            systemMemorySize = 4096;
        }

        static SystemInfo() {
            Reset();
        }
    }
}
