// Stand-in for the Unity engine: scene, frame loop (Engine, run by the host), Time, Input, Screen, Physics
// with sphere colliders, and math, System.Numerics doing the rotations.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using static System.Reflection.BindingFlags;
using N = System.Numerics;

namespace UnityEngine;

public static class Engine
{
    public static List<GameObject> scene = [];
    internal static List<(Object target, float due)> destroys = [];

    public static IEnumerable<T> All<T>() => scene.SelectMany(o => o.components.OfType<T>());

    public static void Frame(float seconds, Vector3 mousePosition, params KeyCode[] keys)
    {
        List<MonoBehaviour> scripts = All<MonoBehaviour>().ToList();
        (Input.last, Input.held, Input.mousePosition) = (Input.held, keys.ToHashSet(), mousePosition);
        Time.time += Time.deltaTime = seconds * Time.timeScale;
        scripts.ForEach(script => Call(script, "Update"));
        scripts.ForEach(script => Call(script, "LateUpdate"));
        // Unlike Unity, which steps physics on a fixed timestep apart from Update, applies gravity
        // by default and resolves collisions, this stub moves each body once per frame, after
        // LateUpdate, by its velocities alone.
        foreach (Rigidbody body in All<Rigidbody>())
        {
            Transform t = body.transform;
            t.position += body.velocity * Time.deltaTime;
            t.rotation = Quaternion.AngleAxis(body.angularVelocity.magnitude * Time.deltaTime * 180 / MathF.PI, body.angularVelocity) * t.rotation;
        }
        foreach (var destroy in destroys.Where(d => d.due <= Time.time).ToList())
        {
            destroys.Remove(destroy);
            if (destroy.target is Component c)
                c.gameObject.components.Remove(c);
            else
                scene.RemoveAll(o => o.transform.IsChildOf(((GameObject)destroy.target).transform));
        }
    }

    // Wakes scripts, as when a scene loads or a copy is made.
    public static void Awake(IEnumerable<MonoBehaviour> scripts) => scripts.ToList().ForEach(script => Call(script, "Awake"));

    static void Call(MonoBehaviour script, string name) => script.GetType().GetMethod(name, Instance | NonPublic | Public)?.Invoke(script, null);
}

public class Object
{
    /// <summary>
    /// Unity's == reports a destroyed object as null, but this Object has no such operator. Held
    /// references to a destroyed object here stay non-null.
    /// </summary>
    public static void Destroy(Object obj, float t = 0) => Engine.destroys.Add((obj, Time.time + t));

    // References among the copied components point at the copies.
    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
    {
        GameObject copy = new() { layer = original.layer };
        Dictionary<Object, Object> copies = new() { [original] = copy, [original.transform] = copy.transform };
        // Copies only this GameObject's own components, as shallow clones, and not its Transform.
        // Unity's Instantiate also copies the child GameObjects.
        copy.components.AddRange(original.components.Skip(1).Select(c => (Component)(copies[c] = (Object)c.MemberwiseClone())));
        foreach (Component component in copy.components)
            foreach (FieldInfo field in component.GetType().GetFields(Instance | NonPublic | Public))
                if (field.GetValue(component) is Object value && copies.TryGetValue(value, out Object to))
                    field.SetValue(component, to);
        (copy.transform.parent, copy.transform.position, copy.transform.rotation) = (parent, position, rotation);
        Engine.Awake(copy.components.OfType<MonoBehaviour>());
        return copy;
    }
}

public class GameObject : Object
{
    internal List<Component> components = [];
    public int layer;

    public GameObject()
    {
        AddComponent<Transform>();
        Engine.scene.Add(this);
    }

    public Transform transform => (Transform)components[0];
    public bool activeSelf { get; private set; } = true;

    public T AddComponent<T>() where T : Component, new()
    {
        T component = new T { gameObject = this };
        components.Add(component);
        return component;
    }

    public T GetComponent<T>() where T : class => transform.GetComponent<T>();
    /// <summary>
    /// In this stub, only the flag is recorded. In Unity an inactive GameObject's scripts stop
    /// receiving Update and its children go inactive, but Engine.Frame here still calls every
    /// script.
    /// </summary>
    public void SetActive(bool value) => activeSelf = value;
}

public class Component : Object
{
    public GameObject gameObject;
    public Transform transform => gameObject.transform;

    public T GetComponent<T>() where T : class => gameObject.components.OfType<T>().FirstOrDefault();
    public T GetComponentInParent<T>() where T : class => GetComponent<T>() ?? transform.parent?.GetComponentInParent<T>();
    public T GetComponentInChildren<T>() where T : class =>
        Engine.scene.Where(o => o.transform.IsChildOf(transform)).SelectMany(o => o.components.OfType<T>()).FirstOrDefault();
}

public class Transform : Component
{
    public Transform parent;
    public Vector3 localPosition;
    public Quaternion localRotation = new(N.Quaternion.Identity);

    Vector3 parentPosition => parent?.position ?? default;
    Quaternion parentRotation => parent?.rotation ?? new(N.Quaternion.Identity);

    public Vector3 position
    {
        get => parentPosition + parentRotation * localPosition;
        set => localPosition = Quaternion.Inverse(parentRotation) * (value - parentPosition);
    }

    public Quaternion rotation
    {
        get => parentRotation * localRotation;
        set => localRotation = Quaternion.Inverse(parentRotation) * value;
    }

    public Vector3 localEulerAngles
    {
        get => localRotation.eulerAngles;
        set => localRotation = Quaternion.Euler(value);
    }

    public Vector3 forward => rotation * Vector3.forward;
    public Vector3 right => rotation * Vector3.right;
    public Vector3 up => rotation * Vector3.up;

    public bool IsChildOf(Transform other) => this == other || parent?.IsChildOf(other) == true;

    public void LookAt(Vector3 worldPosition, Vector3 worldUp) => rotation = Quaternion.LookRotation(worldPosition - position, worldUp);
}

public class MonoBehaviour : Component;

public class Rigidbody : Component
{
    public Vector3 velocity, angularVelocity;
}

// A sphere.
public class Collider : Component
{
    public float radius;
}

public class Camera : Component
{
    // 60 degrees of vertical field of view.
    public Ray ScreenPointToRay(Vector3 pixel)
    {
        float k = MathF.Tan(MathF.PI / 6) * 2 / Screen.height;
        return new(transform.position, transform.rotation * new Vector3((pixel.x - Screen.width / 2) * k, (pixel.y - Screen.height / 2) * k, 1));
    }
}

public struct LayerMask(int value)
{
    public int value = value;

    public static implicit operator int(LayerMask mask) => mask.value;
    public static implicit operator LayerMask(int value) => new(value);
}

public class HeaderAttribute(string header) : Attribute
{
    public readonly string header = header;
}

public class SerializeField : Attribute;

public static class Time
{
    public static float time, deltaTime, timeScale = 1;
}

public enum KeyCode
{
    W, S, A, D, Escape, Mouse0
}

public static class Input
{
    public static Vector3 mousePosition;
    internal static HashSet<KeyCode> held = [], last = [];

    public static bool GetKey(KeyCode key) => held.Contains(key);
    public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !last.Contains(key);
}

public static class Screen
{
    /// <summary>
    /// Fixed here, unlike Unity, where these follow the actual window.
    /// </summary>
    public const int width = 1920, height = 1080;
}

public struct RaycastHit
{
    public Vector3 point;
    public Collider collider;
}

public static class Physics
{
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
        Raycast(new(origin, direction), out hitInfo, maxDistance, layerMask);

    public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
    {
        hitInfo = default;
        foreach (Collider collider in Engine.All<Collider>().Where(c => (layerMask >> c.gameObject.layer & 1) != 0))
        {
            Vector3 o = ray.origin - collider.transform.position;
            float b = Vector3.Dot(o, ray.direction), c = Vector3.Dot(o, o) - collider.radius * collider.radius, distance = -b - MathF.Sqrt(b * b - c);
            // c > 0: the ray starts outside; a miss gives NaN, failing all checks.
            if (c > 0 && distance >= 0 && distance <= maxDistance)
                (maxDistance, hitInfo) = (distance, new() { point = ray.GetPoint(distance), collider = collider });
        }
        return hitInfo.collider != null;
    }
}

public struct Vector2(float x, float y)
{
    public float x = x, y = y;
}

public struct Vector3(float x, float y, float z)
{
    public float x = x, y = y, z = z;

    public static readonly Vector3 zero, right = new(1, 0, 0), up = new(0, 1, 0), forward = new(0, 0, 1);
    public float magnitude => MathF.Sqrt(Dot(this, this));
    public Vector3 normalized => magnitude > 1e-5f ? this * (1 / magnitude) : zero;

    public static implicit operator N.Vector3(Vector3 v) => new(v.x, v.y, v.z);
    public static implicit operator Vector3(N.Vector3 v) => new(v.X, v.Y, v.Z);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => a + b * -1;
    public static Vector3 operator *(Vector3 a, float k) => new(a.x * k, a.y * k, a.z * k);
    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp(t, 0, 1);
    public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
}

public struct Quaternion(N.Quaternion value)
{
    N.Quaternion value = value;
    const float Deg = 180 / MathF.PI;

    // Unity's order: a turn about z, then about x, then about y.
    public Vector3 eulerAngles
    {
        get
        {
            Vector3 f = this * Vector3.forward;
            return new Vector3(-MathF.Asin(Math.Clamp(f.y, -1, 1)), MathF.Atan2(f.x, f.z), MathF.Atan2((this * Vector3.right).y, (this * Vector3.up).y)) * Deg;
        }
    }

    public static Quaternion Euler(Vector3 e) => new(N.Quaternion.CreateFromYawPitchRoll(e.y / Deg, e.x / Deg, e.z / Deg));
    public static Quaternion AngleAxis(float angle, Vector3 axis) => new(N.Quaternion.CreateFromAxisAngle(axis.normalized, angle / Deg));

    // A world matrix's rows are where right, up and its forward, -z, go.
    public static Quaternion LookRotation(Vector3 forward, Vector3 upwards) =>
        new(N.Quaternion.CreateFromRotationMatrix(N.Matrix4x4.CreateWorld(default, forward * -1, upwards)));

    public static Quaternion Inverse(Quaternion q) => new(N.Quaternion.Inverse(q.value));
    public static Quaternion operator *(Quaternion a, Quaternion b) => new(a.value * b.value);
    public static Vector3 operator *(Quaternion q, Vector3 v) => N.Vector3.Transform(v, q.value);
}

public struct Ray(Vector3 origin, Vector3 direction)
{
    public Vector3 origin = origin, direction = direction.normalized;

    public Vector3 GetPoint(float distance) => origin + direction * distance;
}

public static class Mathf
{
    public static float Abs(float f) => MathF.Abs(f);
    public static float Sqrt(float f) => MathF.Sqrt(f);
    /// <summary>
    /// Math.Clamp throws when min exceeds max, whereas Unity's Mathf.Clamp returns a value without
    /// throwing.
    /// </summary>
    public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
}

public static class Random
{
    public static float Range(float min, float max) => min + (float)System.Random.Shared.NextDouble() * (max - min);
}

public class MeshRenderer : Component;

public class TrailRenderer : Component;

public struct Rect
{
    public float width;
}

public class RectTransform : Component
{
    public Vector2 sizeDelta;
    // As wide as sizeDelta: its anchors are together.
    public Rect rect => new() { width = sizeDelta.x };
}
