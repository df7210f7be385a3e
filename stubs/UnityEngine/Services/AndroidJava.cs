// Stands in for Unity's Android bridge (AndroidJavaObject, AndroidJavaClass): a device stand-in with no Java
// behind it. Calls that return an object give another stand-in object; value calls answer 0, false or "".
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        readonly string _className;

        public AndroidJavaObject(string className, params object[] args) { _className = className; }

        public void Call(string methodName, params object[] args) { }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            return Answer<ReturnType>(_className + "." + methodName);
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            return Answer<ReturnType>(_className + "." + methodName);
        }

        public FieldType GetStatic<FieldType>(string fieldName) { return Answer<FieldType>(_className + "." + fieldName); }

        // A stand-in object for object results, "" for strings, the default (0, false) for values.
        static T Answer<T>(string name)
        {
            if (typeof(T) == typeof(string)) return (T)(object)"";
            if (typeof(AndroidJavaObject).IsAssignableFrom(typeof(T)))
                return (T)(object)(typeof(T) == typeof(AndroidJavaClass) ? new AndroidJavaClass(name) : new AndroidJavaObject(name));
            return default(T);
        }

        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
