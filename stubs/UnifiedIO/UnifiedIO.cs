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

        public static byte[] ReadBytes(string path) {
            return System.IO.File.ReadAllBytes(FullPath(path));
        }

        public static void Delete(string path) {
            System.IO.File.Delete(FullPath(path));
        }
    }

    public static class Directory {
        /// <summary>The files in the folder, as paths relative to the persistent data path.</summary>
        public static string[] EnumerateFiles(string path) {
            string[] files = System.IO.Directory.GetFiles(File.FullPath(path));
            for (int i = 0; i < files.Length; i++) {
                files[i] = System.IO.Path.GetRelativePath(Application.persistentDataPath, files[i]);
            }
            return files;
        }
    }
}
