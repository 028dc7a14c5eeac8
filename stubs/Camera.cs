// Stand-in for UnityEngine.Camera (orthographic projection, no drawing), Ray and the 2D physics ray query.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public Color backgroundColor;

        public static Camera main
        {
            get
            {
                foreach (GameObject g in Player.SceneObjects)
                    if (g.tag == "MainCamera" && g.GetComponent<Camera>() is Camera c && c.enabled) return c;
                return null;
            }
        }

        // The whole screen; a screen pixel is orthographicSize / (height / 2) world units.
        public Rect pixelRect { get { return new Rect(0, 0, Screen.width, Screen.height); } }
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        float Unit { get { return orthographicSize * 2 / Screen.height; } }

        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            var local = new Vector3((s.x - Screen.width / 2f) * Unit, (s.y - Screen.height / 2f) * Unit, s.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (w - transform.position);
            return new Vector3(l.x / Unit + Screen.width / 2f, l.y / Unit + Screen.height / 2f, l.z);
        }

        public Ray ScreenPointToRay(Vector3 s)
        {
            return new Ray { origin = ScreenToWorldPoint(new Vector3(s.x, s.y, 0)) };
        }

        public void RenderWithShader(Shader shader, string replacementTag) { }
    }

    // Only along the camera's view (z), as the 2D query needs.
    public struct Ray { internal Vector3 origin; }

    public class Collider2D : Behaviour { }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1), offset;

        // Does the collider's rectangle (in its transform's plane, seen along z) hold the point?
        internal bool Holds(Vector3 point)
        {
            Vector3 s = transform.lossyScale;
            float a = -transform.rotation.eulerAngles.z * MathF.PI / 180;
            Vector3 d = point - transform.position;
            float x = d.x * MathF.Cos(a) - d.y * MathF.Sin(a), y = d.x * MathF.Sin(a) + d.y * MathF.Cos(a);
            return MathF.Abs(x - offset.x * s.x) <= MathF.Abs(size.x * s.x) / 2 && MathF.Abs(y - offset.y * s.y) <= MathF.Abs(size.y * s.y) / 2;
        }
    }

    public struct RaycastHit2D { public Collider2D collider; }

    public static class Physics2D
    {
        // Every active enabled box collider under the ray's point, nearest first.
        public static RaycastHit2D[] GetRayIntersectionAll(Ray ray)
        {
            return Player.SceneObjects.SelectMany(g => g.comps.OfType<BoxCollider2D>())
                .Where(c => c.enabled && c.Holds(ray.origin)).OrderBy(c => c.transform.position.z)
                .Select(c => new RaycastHit2D { collider = c }).ToArray();
        }
    }
}
