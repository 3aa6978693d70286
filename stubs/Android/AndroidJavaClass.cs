// Stand-in for Unity's AndroidJavaClass (UnityEngine): calls the public static method of that name
// on the C# stand-in of the Java class, found in this assembly by the class's simple name.
using System;
using System.Reflection;

namespace UnityEngine {
    public class AndroidJavaClass : IDisposable {
        readonly Type type;

        public AndroidJavaClass(string className) {
            type = typeof(AndroidJavaClass).Assembly.GetType(className.Substring(className.LastIndexOf('.') + 1), true);
        }

        public T CallStatic<T>(string methodName, params object[] args) {
            return (T)type.GetMethod(methodName, BindingFlags.Public | BindingFlags.Static).Invoke(null, args);
        }

        public void Dispose() { }
    }
}
