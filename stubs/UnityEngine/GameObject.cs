// Stand-in for the Unity engine's GameObject and Transform: object trees with components and
// active state. A new object belongs to the loaded scene and is destroyed with it.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public sealed class GameObject : Object {
        internal readonly List<Component> _components = new List<Component>();
        readonly Transform _transform;
        internal bool _activeSelf = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) {
            this.name = name;
            _transform = new Transform();
            _transform._gameObject = this;
            _components.Add(_transform);
            Host.Register(this);
        }

        public Transform transform {
            get { return _transform; }
        }

        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";

        public bool activeSelf {
            get { return _activeSelf; }
        }

        public bool activeInHierarchy {
            get { return _activeSelf && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value) {
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            if (was != activeInHierarchy) Host.ActivationChanged(this, !was);
        }

        public T AddComponent<T>() where T : Component {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type) {
            Component c = (Component)Activator.CreateInstance(type, true);
            c._gameObject = this;
            _components.Add(c);
            if (activeInHierarchy) Host.Wake(c);
            return c;
        }

        public T GetComponent<T>() {
            foreach (Component c in _components) {
                if (c is T t && c) return t;
            }
            return default(T);
        }

        public T GetComponentInChildren<T>() {
            T found = activeInHierarchy ? GetComponent<T>() : default(T);
            for (int i = 0; found == null && i < _transform.childCount; i++) {
                found = _transform.GetChild(i).gameObject.GetComponentInChildren<T>();
            }
            return found;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) {
            List<T> found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        void Collect<T>(List<T> found, bool includeInactive) {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in _components) {
                if (c is T t && c) found.Add(t);
            }
            foreach (Transform child in _transform._children) child.gameObject.Collect(found, includeInactive);
        }

        /// <summary>The first active object of the loaded scene with that name.</summary>
        public static GameObject Find(string name) {
            return Host.Find(go => go.name == name && go.activeInHierarchy);
        }
    }

    public class Transform : Component {
        internal readonly List<Transform> _children = new List<Transform>();
        Transform _parent;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        /// <summary>In the world: the parents' scales, rotations and positions applied to the local position.</summary>
        public Vector3 position {
            get { return _parent == null ? localPosition : _parent.position + _parent.rotation * Vector3.Scale(_parent.lossyScale, localPosition); }
            set {
                if (_parent == null) {
                    localPosition = value;
                    return;
                }
                Vector3 d = _parent.rotation.inverse * (value - _parent.position), s = _parent.lossyScale;
                localPosition = new Vector3(d.x / s.x, d.y / s.y, d.z / s.z);
            }
        }

        public Quaternion rotation {
            get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
            set { localRotation = _parent == null ? value : _parent.rotation.inverse * value; }
        }

        internal Vector3 lossyScale {
            get { return _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale); }
        }

        public Transform parent {
            get { return _parent; }
            set { SetParent(value); }
        }

        public int childCount {
            get { return _children.Count; }
        }

        public Transform GetChild(int index) {
            return _children[index];
        }

        public void SetParent(Transform newParent) {
            if ((object)_parent != null) _parent._children.Remove(this);
            _parent = newParent;
            if ((object)newParent != null) newParent._children.Add(this);
        }
    }
}
