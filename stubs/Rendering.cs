// Stand-in for the Unity engine's renderer side (math types, cameras, lights, renderers, gizmos and
// culling groups): not Unity, only a plain replacement with the members that the library calls.
// Gizmos draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
    }

    public struct Quaternion
    {
    }

    public struct Matrix4x4
    {
        /// <summary>
        /// Only handed to Gizmos, which draw nothing, so no matrix is worked out.
        /// </summary>
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            return default;
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color magenta => new Color(1, 0, 1, 1);
        public static Color yellow => new Color(1, 0.92f, 0.016f, 1);
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static Matrix4x4 matrix { get; set; }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawFrustum(Vector3 center, float fov, float maxRange, float minRange, float aspect)
        {
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60;
        public float aspect { get; set; } = 16f / 9f;
        public float nearClipPlane { get; set; } = 0.3f;

        public static Camera main => Object.FindAll<Camera>().FirstOrDefault();
    }

    public enum LightType
    {
        Spot,
        Directional,
        Point
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public float range { get; set; } = 10;
    }

    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            extents = new Vector3(size.x / 2, size.y / 2, size.z / 2);
        }

        public Vector3 center { get; set; }
        public Vector3 extents { get; set; }
    }

    public class Renderer : Component
    {
        public Bounds bounds { get; set; }
    }

    public struct BoundingSphere
    {
        public Vector3 position;
        public float radius;
    }

    public struct CullingGroupEvent
    {
        internal CullingGroupEvent(int index, bool isVisible)
        {
            this.index = index;
            this.isVisible = isVisible;
        }

        public int index { get; }
        public bool isVisible { get; }
        public bool hasBecomeVisible => isVisible;
        public bool hasBecomeInvisible => !isVisible;
    }

    /// <summary>
    /// Each frame, after LateUpdate, tells for its first count spheres whether each is in its
    /// camera's view: the camera looks along +z from its position, rotation left out.
    /// </summary>
    public class CullingGroup : IDisposable
    {
        static readonly List<CullingGroup> Live = new List<CullingGroup>();
        BoundingSphere[] _spheres;
        bool[] _visible;
        int _count;

        public delegate void StateChanged(CullingGroupEvent sphere);

        public StateChanged onStateChanged;

        public CullingGroup()
        {
            Live.Add(this);
        }

        public Camera targetCamera { get; set; }

        public void SetBoundingSpheres(BoundingSphere[] array)
        {
            _spheres = array;
            _visible = new bool[array.Length];
        }

        public void SetBoundingSphereCount(int count)
        {
            _count = count;
        }

        public void Dispose()
        {
            Live.Remove(this);
        }

        internal static void RunAll()
        {
            foreach (var group in Live.ToArray())
            {
                try
                {
                    group.Run();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
        }

        void Run()
        {
            if (!targetCamera || _spheres == null)
            {
                return;
            }
            var eye = targetCamera.transform.position;
            for (var i = 0; i < _count; i++)
            {
                var x = _spheres[i].position.x - eye.x;
                var y = _spheres[i].position.y - eye.y;
                var z = _spheres[i].position.z - eye.z;
                var distance = Math.Sqrt(x * x + y * y + z * z);
                var radius = _spheres[i].radius;
                var visible = distance <= radius
                    || (Math.Acos(z / distance) - Math.Asin(radius / distance)) * 180 / Math.PI <= targetCamera.fieldOfView / 2;
                if (visible != _visible[i])
                {
                    _visible[i] = visible;
                    onStateChanged?.Invoke(new CullingGroupEvent(i, visible));
                }
            }
        }
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>
    /// The library opens this namespace and calls nothing in it.
    /// </summary>
    internal static class Placeholder
    {
    }
}

namespace UnityEngine.Events
{
    /// <summary>
    /// The library opens this namespace and calls nothing in it.
    /// </summary>
    internal static class Placeholder
    {
    }
}

namespace Unity.Profiling
{
    /// <summary>
    /// The library opens this namespace and calls nothing in it.
    /// </summary>
    internal static class Placeholder
    {
    }
}
