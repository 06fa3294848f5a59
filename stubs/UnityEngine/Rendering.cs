// Stand-in for the Unity engine's rendering parts used by the scripts (Camera, Rect, Renderer,
// materials, meshes, textures, Resources): they hold their values and draw nothing. A camera maps
// world units to screen pixels one to one. Missing art loads as a blank placeholder.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public struct Rect {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height) {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public static bool operator ==(Rect a, Rect b) {
            return a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height;
        }

        public static bool operator !=(Rect a, Rect b) {
            return !(a == b);
        }

        public override bool Equals(object other) {
            return other is Rect r && this == r;
        }

        public override int GetHashCode() {
            return HashCode.Combine(x, y, width, height);
        }
    }

    public class Camera : Behaviour {
        public RenderTexture targetTexture { get; set; }
        public int cullingMask { get; set; } = -1;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public float orthographicSize { get; set; } = 1f;

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main {
            get {
                GameObject go = Host.Find(o => o.tag == "MainCamera" && o.activeInHierarchy && o.GetComponent<Camera>() != null && o.GetComponent<Camera>().enabled);
                return go == null ? null : go.GetComponent<Camera>();
            }
        }

        public Vector3 WorldToScreenPoint(Vector3 position) {
            return position;
        }
    }

    public class Renderer : Component {
        Material[] _materials = new Material[0];

        /// <summary>A copy: changes count only once assigned back.</summary>
        public Material[] sharedMaterials {
            get { return (Material[])_materials.Clone(); }
            set { _materials = (Material[])value.Clone(); }
        }
    }

    public class Material : Object {
        readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();

        public void SetTexture(string name, Texture value) {
            _textures[name] = value;
        }

        public Texture GetTexture(string name) {
            Texture t;
            return _textures.TryGetValue(name, out t) ? t : null;
        }
    }

    public sealed class Mesh : Object { }

    public class MeshFilter : Component {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class Texture2D : Texture {
        internal byte[] _image;

        internal Texture2D() : this(1, 1) { }

        public Texture2D(int width, int height) { }

        /// <summary>The bytes are kept as the image; nothing is decoded.</summary>
        public bool LoadImage(byte[] data) {
            _image = data;
            return true;
        }
    }

    public class RenderTexture : Texture { }

    public static class Resources {
        /// <summary>The art is not here: a blank placeholder of the asked type, named as asked.</summary>
        public static T Load<T>(string path) where T : Object {
            T asset = (T)Activator.CreateInstance(typeof(T), true);
            asset.name = path;
            return asset;
        }

        public static AsyncOperation UnloadUnusedAssets() {
            return new AsyncOperation { progress = 1f };
        }
    }
}
