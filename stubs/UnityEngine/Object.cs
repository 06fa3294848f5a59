// Stand-in for the Unity engine's object model (UnityEngine.Object, Component, Behaviour,
// MonoBehaviour and its coroutines, ScriptableObject). Nothing is rendered; the script messages (Awake, OnEnable,
// Start, Update, OnDisable, OnDestroy, ...) are called by name by the Host's frame loop.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public class Object {
        internal bool _destroyed;
        string _name;

        public virtual string name {
            get { return _name; }
            set { _name = value; }
        }

        // A destroyed object is false and compares equal to null, as in the engine.
        public static implicit operator bool(Object o) {
            return !ReferenceEquals(o, null) && !o._destroyed;
        }

        public static bool operator ==(Object a, Object b) {
            bool aLive = a, bLive = b;
            if (!aLive || !bLive) return aLive == bLive;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) {
            return !(a == b);
        }

        public override bool Equals(object other) {
            return other is Object o ? this == o : (other == null && !this);
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }

        /// <summary>The active components of that type in the loaded scene.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object {
            List<T> found = new List<T>();
            foreach (GameObject go in Host.FindAll(o => o.activeInHierarchy)) {
                foreach (Component c in go._components) {
                    if (c is T t && c) found.Add(t);
                }
            }
            return found.ToArray();
        }

        public static void Destroy(Object obj) {
            Host.DestroyAtEndOfFrame(obj);
        }

        public static void DestroyImmediate(Object obj) {
            Host.DestroyNow(obj);
        }

        /// <summary>
        /// Copies the whole object tree, each component field by field; references into the copied
        /// tree point at the copies, which wake once all are in place.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            GameObject copy = Host.Clone(source, null);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return original is GameObject ? copy as T : copy.GetComponent<T>();
        }
    }

    public class Component : Object {
        internal GameObject _gameObject;

        public GameObject gameObject {
            get { return _gameObject; }
        }

        public Transform transform {
            get { return _gameObject.transform; }
        }

        public override string name {
            get { return _gameObject.name; }
            set { _gameObject.name = value; }
        }

        public T GetComponent<T>() {
            return _gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) {
            return _gameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>() {
            return _gameObject.GetComponentInParent<T>();
        }
    }

    public class Behaviour : Component {
        bool _enabled = true;

        public bool enabled {
            get { return _enabled; }
            set {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour mb && mb._awoken && gameObject.activeInHierarchy) {
                    Host.Send(mb, value ? "OnEnable" : "OnDisable");
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour {
        internal bool _awoken;
        internal bool _started;

        /// <summary>Runs at once up to its first yield, then on the frame loop; it stops with its object.</summary>
        public void StartCoroutine(IEnumerator routine) {
            Host.StartRoutine(this, routine);
        }
    }

    public sealed class WaitForSeconds {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds) {
            _seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame { }

    public class ScriptableObject : Object {
    }
}
