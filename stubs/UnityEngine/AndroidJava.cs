// Stand-in for the Unity engine's Android Java bridge: there is no Android runtime here, so each
// call is only recorded (class.method) and returns nothing.
using System.Collections.Generic;

namespace UnityEngine {
    public class AndroidJavaObject {
        public static readonly List<string> Calls = new List<string>();
        readonly string _className;

        public AndroidJavaObject(string className) {
            _className = className;
        }

        public void CallStatic(string methodName, params object[] args) {
            Calls.Add(_className + "." + methodName);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
