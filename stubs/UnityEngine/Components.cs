// Stand-in for the Unity engine's built-in components (UnityEngine): an orthographic Camera,
// colliders, a Rigidbody, and Physics (its raycast, and a plain step that moves the bodies and
// pushes their capsules apart and out of walls); renderers with their Material, a text mesh, a
// CanvasGroup, particle system and audio source placeholders with the AudioClip and Font assets,
// and an Animator whose states run over their clip lengths. Written for this project; nothing is
// drawn or heard.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        /// <summary>The first enabled camera of the running scenes.</summary>
        public static Camera main => Engine.Live<Camera>().FirstOrDefault(c => c.enabled);

        public float aspect => (float)Screen.width / Screen.height;

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = orthographicSize, w = h * aspect;
            return new Vector3((local.x / w * 0.5f + 0.5f) * Screen.width, (local.y / h * 0.5f + 0.5f) * Screen.height, local.z);
        }

        public Ray ViewportPointToRay(Vector3 viewport)
        {
            float h = orthographicSize, w = h * aspect;
            var offset = new Vector3((viewport.x * 2f - 1f) * w, (viewport.y * 2f - 1f) * h, 0f);
            return new Ray(transform.position + transform.rotation * offset, transform.forward);
        }

        public Ray ScreenPointToRay(Vector3 position) =>
            ViewportPointToRay(new Vector3(position.x / Screen.width, position.y / Screen.height, 0f));
    }

    public abstract class Collider : Component
    {
        /// <summary>A trigger takes part in raycasts but in no contact.</summary>
        public bool isTrigger;
        internal abstract bool Intersect(Ray ray, out float distance);

        /// <summary>How far an upright capsule must move in the ground plane to leave this collider,
        /// or zero when they do not overlap.</summary>
        internal abstract Vector3 PushOut(CapsuleCollider body);

        internal static bool HeightsOverlap(Bounds a, Bounds b) => a.min.y < b.max.y && b.min.y < a.max.y;

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!Intersect(ray, out float d) || d > maxDistance) return false;
            hitInfo = new RaycastHit { point = ray.GetPoint(d), distance = d, collider = this };
            return true;
        }
    }

    /// <summary>An upright capsule around the object's position.</summary>
    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f;
        public float height = 2f;

        public Bounds bounds => new Bounds(transform.position, new Vector3(radius * 2f, Mathf.Max(height, radius * 2f), radius * 2f));

        internal override Vector3 PushOut(CapsuleCollider body)
        {
            Vector3 d = body.transform.position - transform.position;
            d.y = 0f;
            float reach = radius + body.radius, dist = d.magnitude;
            if (dist >= reach || !HeightsOverlap(bounds, body.bounds)) return Vector3.zero;
            // Two centres on one point part along x.
            return (dist > 1e-6f ? d / dist : Vector3.right) * (reach - dist);
        }

        internal override bool Intersect(Ray ray, out float distance)
        {
            distance = float.PositiveInfinity;
            Vector3 c = transform.position;
            float half = Mathf.Max(0f, height * 0.5f - radius);
            Vector3 o = ray.origin - c, d = ray.direction;
            // As in Unity, a ray that starts inside the collider does not see it.
            if ((o - new Vector3(0, Mathf.Clamp(o.y, -half, half), 0)).sqrMagnitude <= radius * radius) return false;
            // The side of the cylinder between the two caps.
            float a = d.x * d.x + d.z * d.z, b = o.x * d.x + o.z * d.z, k = o.x * o.x + o.z * o.z - radius * radius;
            if (a > 1e-9f)
            {
                float disc = b * b - a * k;
                if (disc >= 0)
                {
                    float t = (-b - Mathf.Sqrt(disc)) / a;
                    float y = o.y + t * d.y;
                    if (t >= 0 && y >= -half && y <= half) distance = t;
                }
            }
            // The two caps.
            foreach (float cy in new[] { -half, half })
            {
                Vector3 oc = o - new Vector3(0, cy, 0);
                float bb = Vector3.Dot(oc, d), cc = oc.sqrMagnitude - radius * radius, disc = bb * bb - cc;
                if (disc < 0) continue;
                float t = -bb - Mathf.Sqrt(disc);
                if (t >= 0 && t < distance) distance = t;
            }
            return distance < float.PositiveInfinity;
        }
    }

    /// <summary>A box in the object's own space, turned and scaled with it.</summary>
    public class BoxCollider : Collider
    {
        Vector3 center = Vector3.zero;
        Vector3 size = Vector3.one;

        internal Bounds bounds
        {
            get
            {
                Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
                for (int i = 0; i < 8; i++)
                {
                    var corner = center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    Vector3 w = transform.TransformPoint(corner);
                    min = new Vector3(Mathf.Min(min.x, w.x), Mathf.Min(min.y, w.y), Mathf.Min(min.z, w.z));
                    max = new Vector3(Mathf.Max(max.x, w.x), Mathf.Max(max.y, w.y), Mathf.Max(max.z, w.z));
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        /// <summary>Against the box's extent in the world's axes.</summary>
        internal override Vector3 PushOut(CapsuleCollider body)
        {
            Bounds b = bounds;
            Vector3 p = body.transform.position, min = b.min, max = b.max;
            float r = body.radius;
            if (!HeightsOverlap(b, body.bounds)) return Vector3.zero;
            var d = new Vector3(p.x - Mathf.Clamp(p.x, min.x, max.x), 0f, p.z - Mathf.Clamp(p.z, min.z, max.z));
            float dist = d.magnitude;
            if (dist > 1e-6f) return dist < r ? d / dist * (r - dist) : Vector3.zero;
            // The centre inside the box: out through the nearest side.
            float left = p.x - min.x, right = max.x - p.x, back = p.z - min.z, front = max.z - p.z;
            float least = Mathf.Min(Mathf.Min(left, right), Mathf.Min(back, front));
            if (least == left) return new Vector3(-(left + r), 0f, 0f);
            if (least == right) return new Vector3(right + r, 0f, 0f);
            if (least == back) return new Vector3(0f, 0f, -(back + r));
            return new Vector3(0f, 0f, front + r);
        }

        internal override bool Intersect(Ray ray, out float distance)
        {
            // The ray in local space keeps its parameter, so the slab distances are world distances.
            Vector3 o = transform.InverseTransformPoint(ray.origin);
            Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
            Vector3 min = center - size * 0.5f, max = center + size * 0.5f;
            float near = 0f, far = float.PositiveInfinity;
            distance = 0f;
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, mins = { min.x, min.y, min.z }, maxs = { max.x, max.y, max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(ds[i]) < 1e-9f)
                {
                    if (os[i] < mins[i] || os[i] > maxs[i]) return false;
                    continue;
                }
                float t1 = (mins[i] - os[i]) / ds[i], t2 = (maxs[i] - os[i]) / ds[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
                if (near > far) return false;
            }
            distance = near;
            // As in Unity, a ray that starts inside the collider does not see it.
            return near > 0f;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
    }

    public static class Physics
    {
        const int Iterations = 6;

        /// <summary>Moves each body by its velocity and rests it on the ground plane (y = 0), then pushes
        /// the bodies' capsules out of each other, half the overlap each, and out of the colliders
        /// that have no body, in the ground plane.</summary>
        internal static void Step(float dt)
        {
            foreach (var rb in Engine.Live<Rigidbody>())
            {
                Vector3 p = rb.transform.position + rb.velocity * dt;
                var capsule = rb.GetComponent<CapsuleCollider>();
                float rest = capsule != null ? capsule.height * 0.5f : 0f;
                if (p.y < rest)
                {
                    p.y = rest;
                    if (rb.velocity.y < 0) rb.velocity = new Vector3(rb.velocity.x, 0f, rb.velocity.z);
                }
                rb.transform.position = p;
            }

            var solids = Engine.Live<Collider>().Where(c => !c.isTrigger).ToList();
            var capsules = solids.OfType<CapsuleCollider>().Where(c => c.GetComponent<Rigidbody>() != null).ToList();
            var fixedOnes = solids.Where(c => c.GetComponent<Rigidbody>() == null).ToList();
            // A few passes, as a solver iterates: parting one pair can push a body into a third.
            for (int pass = 0; pass < Iterations; pass++)
            {
                for (int i = 0; i < capsules.Count; i++)
                {
                    for (int j = i + 1; j < capsules.Count; j++)
                    {
                        Vector3 push = capsules[j].PushOut(capsules[i]) * 0.5f;
                        capsules[i].transform.position += push;
                        capsules[j].transform.position -= push;
                    }
                    foreach (var wall in fixedOnes) capsules[i].transform.position += wall.PushOut(capsules[i]);
                }
            }
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            var ray = new Ray(origin, direction);
            hitInfo = default;
            bool any = false;
            foreach (var col in Engine.Live<Collider>())
            {
                if ((layerMask & (1 << col.gameObject.layer)) == 0) continue;
                if (col.Raycast(ray, out var hit, maxDistance) && (!any || hit.distance < hitInfo.distance))
                {
                    hitInfo = hit;
                    any = true;
                }
            }
            return any;
        }
    }

    public class Material
    {
        public Color color = Color.white;
    }

    /// <summary>Draws nothing; its bounds are a unit box scaled with the object.</summary>
    public class Renderer : Component
    {
        public bool enabled = true;
        Material _material = new Material();
        public Material material => _material;
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
        internal override void OnCloned() => _material = new Material { color = _material.color };
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
    }

    public class TextMesh : Component
    {
        public string text;
    }

    /// <summary>Emits nothing; plays for its duration, and may destroy its object when it stops.</summary>
    public class ParticleSystem : Component
    {
        public bool playOnAwake = true;
        public float duration = 1f;
        public bool destroyOnStop;
        bool woken;
        float elapsed;
        bool isPaused;
        bool isPlaying;

        public void Play()
        {
            if (!isPaused) elapsed = 0f;
            isPlaying = true;
            isPaused = false;
        }

        public void Stop()
        {
            isPlaying = isPaused = false;
            if (destroyOnStop) Destroy(gameObject);
        }

        public void Pause()
        {
            isPaused = isPlaying;
            isPlaying = false;
        }

        internal void Advance(float dt)
        {
            if (!woken)
            {
                woken = true;
                if (playOnAwake) Play();
            }
            if (!isPlaying) return;
            elapsed += dt;
            if (elapsed >= duration) Stop();
        }
    }

    public class AudioClip : Object { }

    public class Font : Object { }

    /// <summary>Plays nothing aloud; keeps what it plays, at what volume and pitch.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        public float pitch = 1f;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
    }

    public class AnimationClip : Object
    {
        public float length = 1f;
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips = new AnimationClip[0];
    }

    public struct AnimatorStateInfo
    {
        public int shortNameHash;
        public float normalizedTime;
    }

    /// <summary>Plays states by name; a state's time runs over the length of its clip.</summary>
    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        string state;
        float normalizedTime;
        Dictionary<string, object> parameters = new Dictionary<string, object>();

        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name) h = (h ^ c) * 16777619;
                return h;
            }
        }

        /// <summary>Without a time, a state already playing goes on; with one it starts there.</summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (float.IsNegativeInfinity(normalizedTime)) normalizedTime = stateName == state ? this.normalizedTime : 0f;
            state = stateName;
            this.normalizedTime = normalizedTime;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo { shortNameHash = state == null ? 0 : StringToHash(state), normalizedTime = normalizedTime };

        /// <summary>Play switches states at once, so there is never a transition under way.</summary>
        public bool IsInTransition(int layerIndex) => false;

        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetFloat(string name, float value) => parameters[name] = value;

        internal void Advance(float dt)
        {
            if (!enabled || state == null) return;
            var clip = runtimeAnimatorController?.animationClips.FirstOrDefault(c => c.name == state);
            float length = clip != null && clip.length > 0 ? clip.length : 1f;
            normalizedTime += dt / length;
        }

        internal override void OnCloned() => parameters = new Dictionary<string, object>(parameters);
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }
}
