// Stand-in for the Unity engine's physics parts used by the scripts (Rigidbody, colliders, joints,
// Animator, Physics, LayerMask): they hold their values; nothing is simulated. Trigger contacts
// come from the host (Host.Trigger), and a ray finds nothing.
using System.Collections.Generic;

namespace UnityEngine {
    public class Rigidbody : Component {
        public bool isKinematic { get; set; }
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;

        /// <summary>As an impulse: the velocity changes by force / mass.</summary>
        public void AddForce(Vector3 force) {
            velocity = velocity + force * (1f / mass);
        }
    }

    public class Collider : Component {
        public bool enabled { get; set; } = true;
    }

    public class CharacterController : Collider { }

    public class Joint : Component {
        public Rigidbody connectedBody { get; set; }
        public float breakForce { get; set; } = float.PositiveInfinity;
        public float breakTorque { get; set; } = float.PositiveInfinity;
    }

    public class HingeJoint : Joint { }

    /// <summary>Keeps its parameters; it is never in a transition.</summary>
    public class Animator : Behaviour {
        readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();

        public void SetBool(string name, bool value) {
            _bools[name] = value;
        }

        public bool GetBool(string name) {
            bool value;
            return _bools.TryGetValue(name, out value) && value;
        }

        public bool IsInTransition(int layerIndex) {
            return false;
        }
    }

    public struct LayerMask {
        public int value { get; set; }
    }

    public struct RaycastHit {
        public Vector3 point { get; set; }
    }

    public static class Physics {
        /// <summary>There is no collision world here: a ray hits nothing.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) {
            hitInfo = new RaycastHit();
            return false;
        }
    }
}
