// Stand-in for the native Android app's end of Unity's Java bridge: each static call is printed as
// "native: METHOD(ARGS)" and kept in a list that a test can read.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaClass : IDisposable
    {
        public static readonly List<string> calls = new List<string>();

        public AndroidJavaClass(string className) { }

        public void CallStatic(string methodName, params object[] args)
        {
            string call = methodName + "(" + string.Join(", ", args) + ")";
            calls.Add(call);
            Engine.Print("native: " + call);
        }

        public void Dispose() { }
    }
}
