// Stands in for Unity's UnityEngine.Camera: an orthographic camera over the headless Screen; screen/world
// conversion is plain orthographic maths from its position and orthographicSize. Nothing is rendered.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        static readonly List<Camera> s_all = new List<Camera>();

        public float orthographicSize = 5f;

        // The first enabled camera (Unity picks the one tagged "MainCamera"; the headless scene has one).
        public static Camera main
        {
            get
            {
                s_all.RemoveAll(c => c == null);
                foreach (Camera c in s_all)
                    if (c.isActiveAndEnabled) return c;
                return null;
            }
        }

        public Camera() { s_all.Add(this); }

        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }

        float UnitsPerPixel { get { return 2f * orthographicSize / pixelHeight; } }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 eye = transform.position;
            return new Vector3(eye.x + (position.x - pixelWidth / 2f) * UnitsPerPixel, eye.y + (position.y - pixelHeight / 2f) * UnitsPerPixel, eye.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 eye = transform.position;
            return new Vector3((position.x - eye.x) / UnitsPerPixel + pixelWidth / 2f, (position.y - eye.y) / UnitsPerPixel + pixelHeight / 2f, position.z - eye.z);
        }
    }
}
