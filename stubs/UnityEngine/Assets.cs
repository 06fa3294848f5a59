// Stand-in for the Unity engine's scene components and assets used by the scripts (Light,
// AudioSource, Texture, attributes): they hold their values; nothing is drawn or played.
using System;

namespace UnityEngine {
    public class Light : Behaviour {
        public float intensity { get; set; } = 1f;
        public int cullingMask { get; set; } = -1;
    }

    public class AudioSource : Behaviour {
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }

        public void Play() {
            isPlaying = true;
        }

        public void PlayDelayed(float delay) {
            isPlaying = true;
        }

        public void Stop() {
            isPlaying = false;
        }
    }

    public class Texture : Object {
        public float mipMapBias { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RequireComponent : Attribute {
        public RequireComponent(Type requiredComponent) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute {
        public AddComponentMenu(string menuName) { }
    }
}
