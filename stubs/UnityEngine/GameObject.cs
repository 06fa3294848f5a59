// Stand-in for the Unity engine's GameObject and Transform: object trees with components and
// active state. A new object belongs to the loaded scene and is destroyed with it.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    /// <summary>
    /// Builds object trees in which active state and component lookups follow the parent chain;
    /// each new object registers with the Host, and only SetActive reports activation changes to
    /// it.
    /// </summary>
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

        /// <summary>An object has one transform: asking for another gives it.</summary>
        public Component AddComponent(Type type) {
            if (type == typeof(Transform)) return _transform;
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

        public T GetComponentInChildren<T>(bool includeInactive = false) {
            T found = includeInactive || activeInHierarchy ? GetComponent<T>() : default(T);
            for (int i = 0; found == null && i < _transform.childCount; i++) {
                found = _transform.GetChild(i).gameObject.GetComponentInChildren<T>(includeInactive);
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

        public T GetComponentInParent<T>() {
            for (Transform t = _transform; t != null; t = t.parent) {
                T found = t.gameObject.activeInHierarchy ? t.gameObject.GetComponent<T>() : default(T);
                if (found != null) return found;
            }
            return default(T);
        }

        /// <summary>The active objects of the loaded scene with that tag.</summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) {
            // A tag that is not defined gives an empty array in this stub, unlike Unity, which
            // throws.
            return Host.FindAll(go => go.tag == tag && go.activeInHierarchy).ToArray();
        }

        /// <summary>The first active object of the loaded scene with that name.</summary>
        public static GameObject Find(string name) {
            // A name containing '/' is compared whole with each object's name here, unlike Unity,
            // which takes it as a path down the hierarchy.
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

        public Vector3 forward {
            get { return rotation * Vector3.forward; }
        }

        public Vector3 TransformDirection(Vector3 direction) {
            return rotation * direction;
        }

        /// <summary>Moves by the translation in the transform's own axes.</summary>
        public void Translate(Vector3 translation) {
            position = position + rotation * translation;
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

        /// <summary>The object keeps its place in the world unless told otherwise.</summary>
        public void SetParent(Transform newParent, bool worldPositionStays = true) {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            if ((object)_parent != null) _parent._children.Remove(this);
            _parent = newParent;
            // Moving under an inactive parent, or out from under one, sends no OnEnable or
            // OnDisable here, unlike Unity.
            if ((object)newParent != null) newParent._children.Add(this);
            // localScale is left as it was, unlike Unity, which also adjusts it to keep the world
            // scale.
            if (!worldPositionStays) return;
            position = worldPosition;
            rotation = worldRotation;
        }
    }
}
