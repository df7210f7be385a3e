// Stands in for Unity's UnityEngine.Input: a headless device with no touches, keys or mouse buttons pressed.
using System;

namespace UnityEngine
{
    public enum KeyCode { None = 0, Escape = 27 }

    public static class Input
    {
        public static int touchCount { get { return 0; } }

        public static Touch GetTouch(int index)
        {
            throw new ArgumentException("Index out of bounds.");
        }

        public static bool GetKeyDown(KeyCode key) { return false; }
        public static Vector3 mousePosition { get { return Vector3.zero; } }
    }
}
