// Stand-in for the Unity engine's rendering, audio and physics components: cameras, renderers, meshes, materials,
// particles, audio sources and colliders hold the values the game's code sets and reads back; nothing is drawn,
// heard or simulated. Physics.Raycast tests the colliders' boxes, and a mesh collider's triangles as Unity does.
// Part of the plain .NET stand-in for Unity.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    #region Rendering

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        public float aspect { get { return (float)Screen.width / Screen.height; } }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * local.z;
            float halfWidth = halfHeight * aspect;
            if (Mathf.Approximately(halfHeight, 0f))
                return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(0.5f + 0.5f * local.x / halfWidth, 0.5f + 0.5f * local.y / halfHeight, local.z);
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public Material() { }

        public void SetFloat(string name, float value) { _properties[name] = value; }

        public void SetVector(string name, Vector4 value) { _properties[name] = value; }
    }

    public enum MeshTopology { Triangles = 0, Quads = 2 }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];

        public int[] triangles { get; set; } = new int[0];

        public Vector2[] uv { get; set; } = new Vector2[0];

        public Color32[] colors32 { get; set; } = new Color32[0];

        public Bounds bounds { get; set; }

        public int vertexCount { get { return vertices.Length; } }

        public MeshTopology topology { get; private set; }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            triangles = indices;
            this.topology = topology;
        }

        public void RecalculateBounds()
        {
            if (vertices.Length == 0)
            {
                bounds = new Bounds();
                return;
            }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 v in vertices)
                b.Encapsulate(v);
            bounds = b;
        }
    }

    public class MeshFilter : Component
    {
        private Mesh _sharedMesh;
        private bool _instanced;

        public Mesh sharedMesh
        {
            get { return _sharedMesh; }
            set
            {
                _sharedMesh = value;
                _instanced = false;
            }
        }

        /// <summary>The filter's own copy of its shared mesh, made on first use, as in Unity.</summary>
        public Mesh mesh
        {
            get
            {
                if (!_instanced)
                {
                    _sharedMesh = _sharedMesh == null ? new Mesh() : Instantiate(_sharedMesh);
                    _instanced = true;
                }
                return _sharedMesh;
            }
            set { sharedMesh = value; }
        }
    }

    public class Renderer : Component
    {
        private Material[] _sharedMaterials = new Material[0];

        public bool enabled { get; set; } = true;

        public bool receiveShadows { get; set; } = true;

        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;

        public Material sharedMaterial
        {
            get { return _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null; }
            set { sharedMaterials = new[] { value }; }
        }

        public Material[] sharedMaterials
        {
            get { return _sharedMaterials; }
            set { _sharedMaterials = value; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class ParticleSystem : Component
    {
        private bool _playing;
        private bool _emissionEnabled = true;

        public bool isPlaying { get { return _playing; } }

        public Color startColor { get; set; } = Color.white;

        public int particleCount { get; private set; }

        public void Play() { Play(true); }

        public void Play(bool withChildren)
        {
            _playing = true;
            if (withChildren)
                ForChildren(p => p.Play(false));
        }

        public void Stop() { Stop(true); }

        public void Stop(bool withChildren)
        {
            _playing = false;
            if (withChildren)
                ForChildren(p => p.Stop(false));
        }

        public void Emit(int count) { particleCount += count; }

        private void ForChildren(Action<ParticleSystem> action)
        {
            foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>(true).Where(p => p != this))
                action(child);
        }

        public EmissionModule emission { get { return new EmissionModule(this); } }

        /// <summary>A view of the system's emission settings: setting it through a copy changes the system.</summary>
        public struct EmissionModule
        {
            private readonly ParticleSystem _system;

            internal EmissionModule(ParticleSystem system) { _system = system; }

            public bool enabled
            {
                get { return _system._emissionEnabled; }
                set { _system._emissionEnabled = value; }
            }
        }
    }

    #endregion

    #region Audio

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }

        public float volume { get; set; } = 1f;

        public bool loop { get; set; }

        public bool playOnAwake { get; set; } = true;

        public float spatialBlend { get; set; }

        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }

        public void PlayDelayed(float delay) { isPlaying = true; }

        public void Stop() { isPlaying = false; }

        public void Pause() { isPlaying = false; }

        public void UnPause() { isPlaying = true; }
    }

    public static class AudioListener
    {
        public static bool pause { get; set; }
    }

    #endregion

    #region Physics

    public struct LayerMask
    {
        public int value { get; set; }

        public static implicit operator int(LayerMask mask) { return mask.value; }

        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        /// <summary>The collider's box in its own space.</summary>
        internal virtual Bounds LocalBox { get { return new Bounds(); } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;

        internal override Bounds LocalBox { get { return new Bounds(center, size); } }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        internal override Bounds LocalBox
        {
            get
            {
                Mesh mesh = Mesh;
                return mesh != null ? mesh.bounds : new Bounds();
            }
        }

        internal Mesh Mesh
        {
            get
            {
                if (sharedMesh != null)
                    return sharedMesh;
                var filter = GetComponent<MeshFilter>();
                return filter != null ? filter.sharedMesh : null;
            }
        }
    }

    public class Rigidbody : Component
    {
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }

        public Vector3 point { get; internal set; }

        public float distance { get; internal set; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        }

        /// <summary>The nearest enabled collider of an active object on a layer of the mask whose box (a mesh collider: a triangle) the ray crosses.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit();
            direction = direction.normalized;
            float nearest = maxDistance;
            bool found = false;
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                if (!collider.enabled || (layerMask & (1 << collider.gameObject.layer)) == 0)
                    continue;
                float distance;
                Vector3 point;
                var meshCollider = collider as MeshCollider;
                Mesh mesh = meshCollider != null ? meshCollider.Mesh : null;
                bool hit = mesh != null && mesh.triangles.Length > 0
                    ? HitMesh(collider.transform, mesh, origin, direction, out distance, out point)
                    : HitBox(collider, origin, direction, out distance, out point);
                if (hit && distance <= nearest)
                {
                    nearest = distance;
                    hitInfo = new RaycastHit { collider = collider, point = point, distance = distance };
                    found = true;
                }
            }
            return found;
        }

        /// <summary>The nearest of the mesh's triangles that the ray crosses from the front (as queriesHitBackfaces is off by default), in world space.</summary>
        private static bool HitMesh(Transform t, Mesh mesh, Vector3 origin, Vector3 direction, out float distance, out Vector3 point)
        {
            distance = float.MaxValue;
            Vector3[] vertices = mesh.vertices.Select(v => t.TransformPoint(v)).ToArray();
            int[] triangles = mesh.triangles;
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                Vector3 v0 = vertices[triangles[i]], e1 = vertices[triangles[i + 1]] - v0, e2 = vertices[triangles[i + 2]] - v0;
                Vector3 p = Vector3.Cross(direction, e2);
                float det = Vector3.Dot(e1, p);
                if (det < 1e-8f)
                    continue;
                Vector3 s = origin - v0;
                float u = Vector3.Dot(s, p) / det;
                Vector3 q = Vector3.Cross(s, e1);
                float v = Vector3.Dot(direction, q) / det;
                float along = Vector3.Dot(e2, q) / det;
                if (u >= 0f && v >= 0f && u + v <= 1f && along >= 0f && along < distance)
                    distance = along;
            }
            point = origin + direction * distance;
            return distance < float.MaxValue;
        }

        private static bool HitBox(Collider collider, Vector3 origin, Vector3 direction, out float distance, out Vector3 point)
        {
            Transform t = collider.transform;
            Bounds box = collider.LocalBox;
            Vector3 o = t.InverseTransformPoint(origin);
            Vector3 d = t.InverseTransformPoint(origin + direction) - o;
            float enter = 0f, exit = float.MaxValue;
            for (int axis = 0; axis < 3; axis++)
            {
                float min = box.min[axis], max = box.max[axis];
                if (Mathf.Abs(d[axis]) < 1e-8f)
                {
                    if (o[axis] < min || o[axis] > max)
                    {
                        distance = 0f;
                        point = Vector3.zero;
                        return false;
                    }
                    continue;
                }
                float t1 = (min - o[axis]) / d[axis], t2 = (max - o[axis]) / d[axis];
                enter = Mathf.Max(enter, Mathf.Min(t1, t2));
                exit = Mathf.Min(exit, Mathf.Max(t1, t2));
            }
            point = t.TransformPoint(o + d * enter);
            distance = Vector3.Distance(origin, point);
            return enter <= exit;
        }
    }

    #endregion
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}
