// Stand-in for the Unity engine's scene loading: the Host destroys the current scene's objects and
// runs the builder registered for the new scene's name; an asynchronous load advances over frames.
namespace UnityEngine {
    public class AsyncOperation {
        internal string _scene;

        public float progress { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement {
    public static class SceneManager {
        /// <summary>The scene is loaded at the end of the frame.</summary>
        public static void LoadScene(string sceneName) {
            Host.LoadSceneAtEndOfFrame(sceneName);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) {
            return Host.LoadSceneInFrames(sceneName);
        }
    }
}
