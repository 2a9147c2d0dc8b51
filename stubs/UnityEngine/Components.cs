// A plain stand-in for Unity's engine: renderers, materials, meshes, lights, cameras, particles, audio, animator, gizmos and the nav agent.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
    public enum ReflectionProbeMode { Realtime }
    public enum ReflectionProbeRefreshMode { EveryFrame, ViaScripting }
    public enum ReflectionProbeTimeSlicingMode { NoTimeSlicing }
}

namespace UnityEngine
{
    public class Material : Object
    {
        internal Dictionary<string, object> P = new Dictionary<string, object>();
        internal Renderer instanceOf;
        public Material() { }
        public Material(Material source) { name = source.name; P = new Dictionary<string, object>(source.P); }
        public Color GetColor(string name) => P.TryGetValue(name, out var o) ? (o is Vector4 v ? new Color(v.x, v.y, v.z, v.w) : (Color)o) : Color.black;
        public void SetColor(string name, Color c) => P[name] = c;
        public Vector4 GetVector(string name) => P.TryGetValue(name, out var o) ? (o is Color c ? new Vector4(c.r, c.g, c.b, c.a) : (Vector4)o) : Vector4.zero;
        public void SetVector(string name, Vector4 v) => P[name] = v;
    }

    public class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public Vector2[] uv = new Vector2[0];
        public Vector3[] normals = new Vector3[0];
        public Vector4[] tangents = new Vector4[0];
        public Bounds bounds;
        public Vector3[] vertices { get => _vertices; set { _vertices = value ?? new Vector3[0]; RecalculateBounds(); } }
        public void RecalculateBounds()
        {
            bounds = new Bounds(_vertices.Length == 0 ? Vector3.zero : _vertices[0], Vector3.zero);
            foreach (var v in _vertices)
                bounds.Encapsulate(v);
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] sharedMaterials = new Material[0];
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
        public Material sharedMaterial
        {
            get => sharedMaterials.Length > 0 ? sharedMaterials[0] : null;
            set { if (sharedMaterials.Length == 0) sharedMaterials = new Material[1]; sharedMaterials[0] = value; }
        }
        // Like Unity: reading these gives this renderer its own copies of the shared materials, once.
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < sharedMaterials.Length; i++)
                    if (sharedMaterials[i] != null && sharedMaterials[i].instanceOf != this)
                        sharedMaterials[i] = new Material(sharedMaterials[i]) { instanceOf = this, name = sharedMaterials[i].name + " (Instance)" };
                return sharedMaterials;
            }
        }
        public Material material
        {
            get { if (sharedMaterial == null) sharedMaterial = new Material { instanceOf = this }; return materials[0]; }
        }
        internal virtual Bounds? LocalBounds() { var f = GetComponent<MeshFilter>(); return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : (Bounds?)null; }
        public Bounds bounds { get { Bounds? lb = LocalBounds(); return lb == null ? new Bounds(transform.position, Vector3.zero) : Physics.WorldBounds(transform, lb.Value); } }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones = new Transform[0];
        public Mesh sharedMesh;
        public Bounds localBounds;
        internal override Bounds? LocalBounds() => localBounds;
        /// <summary>
        /// Copies the shared mesh's vertices, triangles, uvs and normals as they are, ignoring
        /// bones and pose, and leaves the target's tangents untouched. Unity's BakeMesh writes the
        /// mesh as deformed by the current skinned pose.
        /// </summary>
        public void BakeMesh(Mesh m)
        {
            Mesh s = sharedMesh ?? new Mesh();
            m.vertices = (Vector3[])s.vertices.Clone();
            m.triangles = (int[])s.triangles.Clone();
            m.uv = (Vector2[])s.uv.Clone();
            m.normals = (Vector3[])s.normals.Clone();
        }
    }

    public class TrailRenderer : Renderer
    {
        /// <summary>
        /// This does nothing here because the stub keeps no trail points. In Unity it removes every
        /// point of the trail.
        /// </summary>
        public void Clear() { }
    }

    public class TextMesh : Component { public string text = ""; }

    public enum LightType { Point }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float range = 10f, intensity = 1f;
        public LightType type = LightType.Point;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public Ray ViewportPointToRay(Vector3 p)
        {
            float tan = MathF.Tan(fieldOfView * 0.5f * MathF.PI / 180f);
            float aspect = Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;
            Vector3 d = transform.TransformDirection(new Vector3((2f * p.x - 1f) * tan * aspect, (2f * p.y - 1f) * tan, 1f));
            // Here the ray starts at the camera's position, while Unity's starts on the near clip
            // plane. The direction comes from the field of view and the screen's aspect: for
            // example, p = (0.5, 0.5) gives the camera's forward axis.
            return new Ray(transform.position, d.normalized);
        }
    }

    public class ReflectionProbe : Behaviour
    {
        public Rendering.ReflectionProbeMode mode;
        public Rendering.ReflectionProbeRefreshMode refreshMode;
        public Rendering.ReflectionProbeTimeSlicingMode timeSlicingMode;
    }

    public class ParticleSystem : Component
    {
        public struct EmitParams
        {
            public Vector3 position;
        }
        public int particleCount;
        public Vector3 lastEmitPosition;
        /// <summary>
        /// This only records the last emit position and adds to the count, which never falls. Unity
        /// simulates the particles, and particleCount drops as they die.
        /// </summary>
        public void Emit(EmitParams p, int count) { lastEmitPosition = p.position; particleCount += count; }
    }

    public class AudioClip : Object
    {
        public float length;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f, spatialBlend, maxDistance = 500f, dopplerLevel = 1f, time;
        public int priority = 128;
        public bool loop;
        bool playing, paused;
        public bool isPlaying => playing && !paused && clip != null;
        public void Play() { if (playing || (clip != null && time >= clip.length)) time = 0; playing = clip != null; paused = false; }
        public void Pause() => paused = true;
        public void UnPause() => paused = false;
        internal override void OnFrame()
        {
            if (!enabled || !isPlaying) return;
            time += Time.unscaledDeltaTime * MathF.Abs(pitch);
            if (time < clip.length) return;
            if (loop && clip.length > 0) time %= clip.length;
            else { playing = false; time = 0; }
        }
    }

    public enum AvatarIKGoal { RightHand }

    public class Animator : Behaviour
    {
        internal Dictionary<string, object> P = new Dictionary<string, object>();
        public float[] layerWeights = { 1f };
        public Vector3 lookAtPosition;
        public float lookAtWeight;
        public Vector3[] ikPositions = new Vector3[4];
        public float[] ikPositionWeights = new float[4];
        T Get<T>(string name) => P.TryGetValue(name, out var o) && o is T v ? v : default;
        /// <summary>
        /// A trigger stays true here until it is set otherwise, since no state machine runs. Unity
        /// resets a trigger when a transition consumes it.
        /// </summary>
        public void SetTrigger(string name) => P[name] = true;
        public void SetBool(string name, bool v) => P[name] = v;
        public bool GetBool(string name) => Get<bool>(name);
        public void SetFloat(string name, float v) => P[name] = v;
        public void SetInteger(string name, int v) => P[name] = v;
        public void SetLayerWeight(int layer, float w) { if (layer >= layerWeights.Length) Array.Resize(ref layerWeights, layer + 1); layerWeights[layer] = w; }
        public void SetLookAtPosition(Vector3 p) => lookAtPosition = p;
        public void SetLookAtWeight(float w) => lookAtWeight = w;
        public void SetIKPosition(AvatarIKGoal g, Vector3 p) => ikPositions[(int)g] = p;
        public void SetIKPositionWeight(AvatarIKGoal g, float w) => ikPositionWeights[(int)g] = w;
        public float GetIKPositionWeight(AvatarIKGoal g) => ikPositionWeights[(int)g];
    }

    public class Texture : Object { }
    public class Texture2D : Texture { public Texture2D(int width, int height) { } }

    public class Gizmos
    {
        public static Matrix4x4 matrix = Matrix4x4.identity;
        public static Color color = Color.white;
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale) { }
    }
}

namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f, radius = 0.5f, height = 2f, stoppingDistance;
        public Vector3 velocity, desiredVelocity;
        public bool isStopped;
        Vector3 target;
        bool hasTarget;
        public Vector3 destination { get => hasTarget ? target : transform.position; }
        /// <summary>
        /// This always takes the point and returns true. Unity returns false when the destination
        /// cannot be requested.
        /// </summary>
        public bool SetDestination(Vector3 p) { target = p; hasTarget = true; return true; }
        public void Stop() => isStopped = true;
        public void Resume() => isStopped = false;
        public override bool enabled { get => base.enabled; set { base.enabled = value; if (!value) velocity = desiredVelocity = Vector3.zero; } }
        /// <summary>
        /// The agent moves straight at the target in the horizontal plane at full speed, with no
        /// nav mesh, path, acceleration or avoidance, then turns its yaw to the move. Unity's agent
        /// follows a path on the nav mesh.
        /// </summary>
        internal override void OnFrame()
        {
            velocity = desiredVelocity = Vector3.zero;
            float dt = Time.deltaTime;
            if (!enabled || isStopped || !hasTarget) return;
            Vector3 pos = transform.position, to = target - pos;
            to.y = 0;
            float dist = to.magnitude, left = dist - stoppingDistance;
            if (left <= 1e-5f) return;
            Vector3 dir = to / dist;
            if (dt > 0)
            {
                float step = MathF.Min(speed * dt, left);
                transform.position = pos + dir * step;
                velocity = dir * (step / dt);
                left -= step;
                Vector3 e = transform.eulerAngles;
                transform.eulerAngles = new Vector3(e.x, MathF.Atan2(dir.x, dir.z) * 180f / MathF.PI, e.z);
            }
            if (left > 1e-5f) desiredVelocity = dir * speed;
        }
    }
}
