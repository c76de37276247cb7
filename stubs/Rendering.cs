// Stand-in for Unity's camera, physics, meshes, renderers and URP volumes, written for this project.
using System;
using System.Collections.Generic;
using System.Linq;
using N = System.Numerics;

namespace UnityEngine
{
    public static class Screen
    {
        /// <summary>
        /// A fixed 1280 by 720 screen, while Unity reports the real window size.
        /// </summary>
        public static int width => 1280;
        public static int height => 720;
    }

    public struct Ray
    {
        internal Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = Vector3.From(N.Vector3.Normalize(direction.N));
        }
    }

    public struct RaycastHit
    {
        public Transform transform { get; internal set; }
    }

    // A perspective camera looking along its forward (z) axis; fieldOfView is vertical.
    public class Camera : Component
    {
        internal float fieldOfView = 60;

        public static Camera main => Engine.All<Camera>().FirstOrDefault(c => c.tag == "MainCamera");

        float TanY => MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2);
        float TanX => TanY * Screen.width / Screen.height;

        public Ray ScreenPointToRay(Vector3 p)
        {
            Vector3 d = new Vector3((2 * p.x / Screen.width - 1) * TanX, (2 * p.y / Screen.height - 1) * TanY, 1);
            // The ray starts at the camera's position here; Unity starts it on the near clip
            // plane.
            return new Ray(transform.position, transform.TransformDirection(d));
        }

        public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / Screen.width, p.y / Screen.height, p.z);

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            N.Vector3 l = N.Vector3.Transform((p - transform.position).N, N.Quaternion.Inverse(transform.rotation.N));
            return new Vector3((l.X / (l.Z * TanX) + 1) / 2 * Screen.width, (l.Y / (l.Z * TanY) + 1) / 2 * Screen.height, l.Z);
        }
    }

    public static class Physics
    {
        // The nearest active MeshCollider whose mesh bounds, placed by its transform, the ray meets.
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
        {
            hit = default;
            float best = maxDistance;
            foreach (MeshCollider c in Engine.All<MeshCollider>())
            {
                // Only the local box around the mesh vertices is tested and convex is ignored,
                // while Unity tests the mesh's own surface.
                if (c.sharedMesh == null || c.sharedMesh.vertices.Length == 0) continue;
                N.Matrix4x4.Invert(c.transform.WorldMatrix, out N.Matrix4x4 inverse);
                N.Vector3 o = N.Vector3.Transform(ray.origin.N, inverse), d = N.Vector3.TransformNormal(ray.direction.N, inverse);
                Vector3[] v = c.sharedMesh.vertices;
                N.Vector3 min = v.Aggregate(v[0].N, (m, x) => N.Vector3.Min(m, x.N)), max = v.Aggregate(v[0].N, (m, x) => N.Vector3.Max(m, x.N));
                float near = float.NegativeInfinity, far = float.PositiveInfinity;
                for (int i = 0; i < 3; i++)
                {
                    float oi = o[i], di = d[i];
                    if (MathF.Abs(di) < 1e-9f)
                    {
                        if (oi < min[i] || oi > max[i]) far = -1;
                        continue;
                    }
                    float t1 = (min[i] - oi) / di, t2 = (max[i] - oi) / di;
                    near = MathF.Max(near, MathF.Min(t1, t2));
                    far = MathF.Min(far, MathF.Max(t1, t2));
                }
                // A ray starting inside a box hits it at its far side here; Unity does not report
                // colliders the ray starts inside.
                float t = near >= 0 ? near : far;
                if (far >= near && t >= 0 && t < best)
                {
                    best = t;
                    hit.transform = c.transform;
                }
            }
            return hit.transform != null;
        }
    }

    public class Mesh : Object
    {
        Vector3[] points = new Vector3[0];

        public Vector3[] vertices { get { return (Vector3[])points.Clone(); } set { points = (Vector3[])value.Clone(); } }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        bool own;

        // The filter's own copy of the shared mesh, made on first use.
        public Mesh mesh
        {
            get
            {
                if (!own) sharedMesh = new Mesh { vertices = sharedMesh.vertices };
                own = true;
                return sharedMesh;
            }
        }
    }

    public class MeshCollider : Component
    {
        public Mesh sharedMesh;
        public bool convex;
    }

    public class Material : Object
    {
        public Color color;
    }

    public class Renderer : Component
    {
        /// <summary>
        /// A plain shared array here; Unity's materials getter hands back instanced copies.
        /// </summary>
        public Material[] materials = new Material[0];
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
    }

    public class Sprite : Object { }

    public class Canvas : Component { }
}

namespace UnityEngine.Rendering
{
    public class VolumeComponent : ScriptableObject { }

    public class MinFloatParameter
    {
        public float value;
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }
    }

    public class Volume : Component
    {
        public VolumeProfile profile;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class DepthOfField : VolumeComponent
    {
        public MinFloatParameter focusDistance = new MinFloatParameter();
    }
}
