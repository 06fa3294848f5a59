// Stand-in for the Unified IO file plugin: real files, with paths relative to
// Application.persistentDataPath (a leading '/' is relative too).
using UnityEngine;

namespace UnifiedIO {
    public static class File {
        internal static string FullPath(string path) {
            return System.IO.Path.Combine(Application.persistentDataPath, path.TrimStart('/'));
        }

        public static void WriteBytes(string path, byte[] data) {
            string full = FullPath(path);
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(full));
            System.IO.File.WriteAllBytes(full, data);
        }
    }
}
