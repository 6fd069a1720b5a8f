// Stand-in for the Unity engine (UnityEngine): its value types, physics, components and services,
// plain, with only the members that the game's scripts and the host in example/ call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class SerializeField : Attribute {}

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) {}
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);

        public override string ToString() => $"({x:0.00}, {y:0.00})";
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 right => new Vector3(1, 0, 0);

        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);

        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    }

    /// <summary>
    /// Holds a rotation as its Euler angles (degrees): Z, then X, then Y, as Unity applies them.
    /// </summary>
    public struct Quaternion
    {
        public Vector3 eulerAngles;

        public static Quaternion Euler(float x, float y, float z) => new Quaternion { eulerAngles = new Vector3(x, y, z) };

        public static Vector3 operator *(Quaternion q, Vector3 v) => Rotate(q.eulerAngles, v, false);

        internal static Vector3 Rotate(Vector3 e, Vector3 v, bool inverse)
        {
            float[] angles = inverse ? new[] { -e.y, -e.x, -e.z } : new[] { e.z, e.x, e.y };
            int[] axes = inverse ? new[] { 1, 0, 2 } : new[] { 2, 0, 1 };
            for (int i = 0; i < 3; i++)
            {
                double r = angles[i] * Math.PI / 180;
                float c = (float)Math.Cos(r), s = (float)Math.Sin(r);
                v = axes[i] == 0 ? new Vector3(v.x, c * v.y - s * v.z, s * v.y + c * v.z)
                    : axes[i] == 1 ? new Vector3(c * v.x + s * v.z, v.y, c * v.z - s * v.x)
                    : new Vector3(c * v.x - s * v.y, s * v.x + c * v.y, v.z);
            }
            return v;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            a = 1;
        }

        public static Color white => new Color(1, 1, 1);

        public override string ToString() => $"RGB({r:0.00}, {g:0.00}, {b:0.00})";
    }

    public struct Bounds
    {
        public Vector3 size;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.size = size;
        }
    }

    public static class Mathf
    {
        public static float Repeat(float t, float length) => t - (float)Math.Floor(t / length) * length;

        public static float DeltaAngle(float current, float target)
        {
            float delta = Repeat(target - current, 360);
            return delta > 180 ? delta - 360 : delta;
        }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }

    public static class Time
    {
        public static float fixedDeltaTime = 0.02f;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible = true;
        public static CursorLockMode lockState;
    }

    /// <summary>
    /// Reads the saved preferences from PlayerPrefs.txt in the working folder, one key=value a line.
    /// </summary>
    public static class PlayerPrefs
    {
        static string Get(string key) => File.Exists("PlayerPrefs.txt")
            ? File.ReadAllLines("PlayerPrefs.txt").Where(l => l.StartsWith(key + "=")).Select(l => l.Substring(key.Length + 1)).FirstOrDefault()
            : null;

        public static float GetFloat(string key) => float.TryParse(Get(key), NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : 0;

        public static string GetString(string key) => Get(key) ?? "";
    }

    public class Collider : Component
    {
        public bool isTrigger;
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal Vector3 worldCenter => transform.position + center;
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        public Transform transform;
        public float distance;
    }

    public enum ForceMode { Force, Impulse }

    /// <summary>
    /// Moves by its velocity each fixed step and damps it; no gravity, no collisions between bodies.
    /// </summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public bool detectCollisions = true;

        public void AddForce(Vector3 force, ForceMode mode) => velocity += mode == ForceMode.Impulse ? force : force * Time.fixedDeltaTime;

        public void AddTorque(Vector3 torque, ForceMode mode) => angularVelocity += mode == ForceMode.Impulse ? torque : torque * Time.fixedDeltaTime;
    }

    public static class Physics
    {
        static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        /// <summary>
        /// The nearest sphere collider along the ray within maxDistance; one the ray starts inside is not hit.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit { distance = maxDistance };
            foreach (SphereCollider sphere in Engine.All<SphereCollider>())
            {
                Vector3 to = sphere.worldCenter - ray.origin;
                float along = Vector3.Dot(to, ray.direction);
                float rest = sphere.radius * sphere.radius - (Vector3.Dot(to, to) - along * along);
                float distance = along - (float)Math.Sqrt(Math.Max(rest, 0));
                if (rest >= 0 && distance >= 0 && distance <= hitInfo.distance)
                {
                    hitInfo = new RaycastHit { transform = sphere.transform, distance = distance };
                }
            }
            return hitInfo.transform != null;
        }

        internal static void Step()
        {
            List<SphereCollider> triggers = Engine.All<SphereCollider>().Where(c => c.isTrigger).ToList();
            foreach (Rigidbody body in Engine.All<Rigidbody>())
            {
                body.transform.position += body.velocity * Time.fixedDeltaTime;
                body.transform.eulerAngles += body.angularVelocity * (float)(180 / Math.PI) * Time.fixedDeltaTime;
                body.velocity *= 0.9f;
                body.angularVelocity *= 0.9f;
                SphereCollider own = body.GetComponent<SphereCollider>();
                if (own == null)
                {
                    continue;
                }
                foreach (SphereCollider trigger in triggers.Where(t => t != own))
                {
                    bool inside = body.detectCollisions && Vector3.Distance(own.worldCenter, trigger.worldCenter) < own.radius + trigger.radius;
                    if (!inside)
                    {
                        touching.Remove((own, trigger));
                    }
                    else if (touching.Add((own, trigger)))
                    {
                        foreach (MonoBehaviour behaviour in body.gameObject.components.OfType<MonoBehaviour>().ToList())
                        {
                            behaviour.Send("OnTriggerEnter", trigger);
                        }
                    }
                }
            }
        }
    }

    public class Material : Object
    {
        public Color color = Color.white;
    }

    public static class Resources
    {
        /// <summary>
        /// The game's art is missing: every asset loads as a blank placeholder.
        /// </summary>
        public static T Load<T>(string path) where T : Object, new() => new T { name = path };
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        [NonSerialized] Material instance;

        public Material material
        {
            get => instance ?? (instance = new Material());
            set => instance = value;
        }
    }

    public class MeshRenderer : Renderer {}

    public class Camera : Behaviour {}

    public class Canvas : Behaviour {}

    public class RectTransform : Component
    {
        public Vector2 sizeDelta;
    }

    public struct AnimatorStateInfo
    {
        internal string state;

        public bool IsName(string name) => state == name;
    }

    /// <summary>
    /// A trigger takes it straight to the state of that name; floats are taken and not used.
    /// </summary>
    public class Animator : Behaviour
    {
        string state = "";

        public void SetFloat(string name, float value) {}

        public void SetTrigger(string name) => state = name;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { state = state };
    }

    public class AudioClip : Object {}

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool isPlaying;

        public void Play()
        {
            isPlaying = true;
            Debug.Log("Sound played: " + clip.name);
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color = Color.white;
    }
}
