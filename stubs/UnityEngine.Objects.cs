// Stand-in for the Unity engine's objects (UnityEngine): scene, components, life cycle, frame loop and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object {
    internal bool destroyed;

    public virtual string name { get; set; }

    static bool Dead(Object o) => o is null || o.destroyed;
    public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => !Dead(o);
    public override bool Equals(object other) => other is Object o && this == o;
    public override int GetHashCode() => base.GetHashCode();
    internal Object Copy() => (Object)MemberwiseClone();

    public static T Instantiate<T>(T original, Transform parent = null) where T : Object => Clone(original, parent, null);

    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
        Clone(original, null, placed => placed.SetPositionAndRotation(position, rotation));

    static T Clone<T>(T original, Transform parent, Action<Transform> place) where T : Object {
        // A component is copied alone here and stays on the source's GameObject; Unity instead
        // clones that component's whole GameObject and returns the matching component of the
        // clone.
        if (original is not GameObject source) {
            var copy = original.Copy();
            copy.name = original.name + "(Clone)";
            return (T)copy;
        }
        var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        var clone = source.CopyTree(map, parent);
        // Fields that pointed inside the original now point at the copies.
        foreach (var component in map.Values.OfType<Component>()) {
            Relink(component, map);
        }
        clone.name = source.name + "(Clone)";
        place?.Invoke(clone.transform);
        Engine.Wake(clone);
        return clone as T;
    }

    static void Relink(Component copy, Dictionary<object, object> map) {
        for (var type = copy.GetType(); type != typeof(Component); type = type.BaseType) {
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                var value = field.GetValue(copy);
                if (value is Object target && map.TryGetValue(target, out var mapped)) {
                    field.SetValue(copy, mapped);
                } else if (value is IList list && list.Cast<object>().Any(item => item is Object && map.ContainsKey(item))) {
                    var relinked = value is Array array ? (IList)array.Clone() : (IList)Activator.CreateInstance(value.GetType(), value);
                    for (var i = 0; i < relinked.Count; i++) {
                        if (relinked[i] is Object item && map.TryGetValue(item, out var copied)) {
                            relinked[i] = copied;
                        }
                    }
                    field.SetValue(copy, relinked);
                }
            }
        }
    }

    /// <summary>
    /// Destruction happens at once here and sends no OnDisable or OnDestroy; Unity defers it until
    /// after the current Update loop and calls OnDestroy.
    /// </summary>
    public static void Destroy(Object target) {
        if (!target) {
            return;
        }
        if (target is GameObject gameObject) {
            gameObject.transform.parent?.children.Remove(gameObject.transform);
            gameObject.Kill();
        } else if (target is Component component) {
            component.gameObject.components.Remove(component);
            component.destroyed = true;
        } else {
            target.destroyed = true;
        }
    }

    // No scenes are loaded or unloaded here, so every object already lives on.
    public static void DontDestroyOnLoad(Object target) { }

    public static T FindAnyObjectByType<T>() where T : Object => GameObject.Live<T>().FirstOrDefault();
}

public class ScriptableObject : Object { }

public sealed class GameObject : Object {
    internal static readonly List<GameObject> all = [];
    internal readonly List<Component> components = [];
    // A prefab asset: outside the live scene, so it never wakes, updates, is found or is hit.
    internal bool asset;

    public GameObject(string name) {
        this.name = name;
        transform = new Transform();
        Attach(transform);
        all.Add(this);
    }

    public Transform transform { get; }
    public int layer { get; set; }
    public bool activeSelf { get; private set; } = true;
    public bool activeInHierarchy => activeSelf && !destroyed && (transform.parent ? transform.parent.gameObject.activeInHierarchy : !asset);

    internal static IEnumerable<T> Live<T>() =>
        all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();

    /// <summary>
    /// Unity also sends OnEnable or OnDisable when this changes; the stub never sends either.
    /// </summary>
    public void SetActive(bool value) {
        activeSelf = value;
        Engine.Wake(this);
    }

    void Attach(Component component) {
        component.gameObject = this;
        components.Add(component);
    }

    public T AddComponent<T>() where T : Component {
        var component = (T)Activator.CreateInstance(typeof(T), true);
        Attach(component);
        Engine.Wake(this);
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public T[] GetComponents<T>() => components.OfType<T>().ToArray();

    public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
        Tree().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();

    IEnumerable<GameObject> Tree() => transform.children.SelectMany(child => child.gameObject.Tree()).Prepend(this);

    internal GameObject CopyTree(Dictionary<object, object> map, Transform parent) {
        var copy = new GameObject(name) { layer = layer, activeSelf = activeSelf };
        map[this] = copy;
        map[transform] = copy.transform;
        copy.transform.localPosition = transform.localPosition;
        copy.transform.localRotation = transform.localRotation;
        copy.transform.localScale = transform.localScale;
        copy.transform.parent = parent;
        parent?.children.Add(copy.transform);
        foreach (var component in components.Skip(1)) {
            var clone = (Component)component.Copy();
            if (clone is MonoBehaviour behaviour) {
                behaviour.awoken = behaviour.started = false;
            }
            copy.Attach(clone);
            map[component] = clone;
        }
        foreach (var child in transform.children.ToArray()) {
            child.gameObject.CopyTree(map, copy.transform);
        }
        return copy;
    }

    internal void Kill() {
        foreach (var child in transform.children.ToArray()) {
            child.gameObject.Kill();
        }
        foreach (var component in components) {
            component.destroyed = true;
        }
        destroyed = true;
        all.Remove(this);
    }
}

public class Component : Object {
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

    public bool TryGetComponent<T>(out T component) {
        component = GetComponent<T>();
        return component != null;
    }

    public T GetComponentInParent<T>() {
        for (var t = transform; t; t = t.parent) {
            if (t.GetComponent<T>() is { } found) {
                return found;
            }
        }
        return default;
    }
}

public sealed class Transform : Component {
    internal readonly List<Transform> children = [];

    public Transform parent { get; internal set; }
    public Vector3 localPosition { get; set; }
    public Quaternion localRotation { get; set; } = Quaternion.identity;
    public Vector3 localScale { get; set; } = Vector3.one;

    public Vector3 position {
        get => parent ? parent.TransformPoint(localPosition) : localPosition;
        set => localPosition = parent ? parent.InverseTransformPoint(value) : value;
    }

    public Quaternion rotation {
        get => parent ? parent.rotation * localRotation : localRotation;
        set => localRotation = parent ? Quaternion.Inverse(parent.rotation) * value : value;
    }

    public Vector3 lossyScale => parent ? Vector3.Scale(parent.lossyScale, localScale) : localScale;
    public Vector3 forward => rotation * Vector3.forward;

    public void SetParent(Transform newParent, bool worldPositionStays) {
        var (oldPosition, oldRotation, oldScale) = (position, rotation, lossyScale);
        parent?.children.Remove(this);
        parent = newParent;
        newParent?.children.Add(this);
        if (worldPositionStays) {
            SetPositionAndRotation(oldPosition, oldRotation);
            var parentScale = newParent ? newParent.lossyScale : Vector3.one;
            localScale = new(oldScale.x / parentScale.x, oldScale.y / parentScale.y, oldScale.z / parentScale.z);
        }
        Engine.Wake(gameObject);
    }

    public void SetPositionAndRotation(Vector3 position, Quaternion rotation) {
        this.position = position;
        this.rotation = rotation;
    }

    public Vector3 TransformPoint(Vector3 point) {
        var local = localPosition + localRotation * Vector3.Scale(localScale, point);
        return parent ? parent.TransformPoint(local) : local;
    }

    public Vector3 InverseTransformPoint(Vector3 point) {
        var local = Quaternion.Inverse(localRotation) * ((parent ? parent.InverseTransformPoint(point) : point) - localPosition);
        return new(local.x / localScale.x, local.y / localScale.y, local.z / localScale.z);
    }
}

public class Behaviour : Component {
    /// <summary>
    /// A plain flag here; in Unity setting it also sends OnEnable or OnDisable.
    /// </summary>
    public bool enabled { get; set; } = true;
}

public class MonoBehaviour : Behaviour {
    internal bool awoken, started;

    public void StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class SerializeField : Attribute { }

public sealed class WaitForSeconds(float seconds) {
    internal readonly float seconds = seconds;
}

public static class Time {
    public static float time { get; internal set; }
    public static float deltaTime { get; internal set; }
    /// <summary>
    /// Fixed at 0.02 s here; Unity's default is the same, but there it can be set.
    /// </summary>
    public static float fixedDeltaTime => 0.02f;
}

public static class Random {
    static System.Random generator = new();

    /// <summary>
    /// Backed by System.Random, so a seed gives a different sequence from Unity's own generator.
    /// </summary>
    public static void InitState(int seed) => generator = new System.Random(seed);
    /// <summary>
    /// NextSingle lies in [0, 1), while Unity's Random.value can also return 1.0.
    /// </summary>
    public static float value => generator.NextSingle();
    public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

    public static Vector2 insideUnitCircle {
        get {
            var radius = MathF.Sqrt(value);
            var angle = value * 2f * MathF.PI;
            return new(radius * MathF.Cos(angle), radius * MathF.Sin(angle));
        }
    }
}

// Unity's Resources folders: the game stand-in ships its assets here.
public static class Resources {
    internal static readonly Dictionary<string, Object> assets = [];

    public static T Load<T>(string path) where T : Object => assets.GetValueOrDefault(path) as T;

    public static T[] LoadAll<T>(string path) where T : Object =>
        assets.Where(asset => Path.GetDirectoryName(asset.Key) == path.TrimEnd('/')).Select(asset => asset.Value).OfType<T>().ToArray();

    /// <summary>
    /// Only GameObjects and their components are searched, so ScriptableObjects such as the items
    /// in Resources.assets are never returned; Unity's call also finds loaded assets like these.
    /// </summary>
    public static T[] FindObjectsOfTypeAll<T>() where T : Object =>
        GameObject.all.Concat<Object>(GameObject.all.SelectMany(g => g.components)).OfType<T>().ToArray();
}

// The stand-in's own player loop: the host runs frames with Run, and a test starts afresh with Reset.
public static class Engine {
    const double FrameSeconds = 1.0 / 60.0;
    static readonly Dictionary<(Type, string), MethodInfo> messages = [];
    static readonly List<Routine> routines = [];
    static double now, physicsNow;

    sealed class Routine(MonoBehaviour owner, IEnumerator steps) {
        public readonly MonoBehaviour Owner = owner;
        public readonly IEnumerator Steps = steps;
        public double ResumeAt;
    }

    public static void Run(float seconds) {
        for (var end = now + seconds - 1e-9; now < end;) {
            Frame();
        }
    }

    public static void Reset() {
        foreach (var gameObject in GameObject.all.ToArray()) {
            Object.Destroy(gameObject);
        }
        routines.Clear();
        Resources.assets.Clear();
        now = physicsNow = 0;
        Time.time = 0f;
    }

    static void Frame() {
        foreach (var behaviour in GameObject.Live<MonoBehaviour>().Where(b => !b.started && b.enabled)) {
            behaviour.started = true;
            Send(behaviour, "Start");
        }
        now += FrameSeconds;
        Time.deltaTime = Time.fixedDeltaTime;
        while (physicsNow + Time.fixedDeltaTime <= now + 1e-9) {
            physicsNow += Time.fixedDeltaTime;
            Time.time = (float)physicsNow;
            SendAll("FixedUpdate");
            // This step only advances each live body by its velocity; Unity's physics step also
            // applies gravity and resolves collisions.
            foreach (var body in GameObject.Live<Rigidbody>()) {
                body.transform.position += body.linearVelocity * Time.fixedDeltaTime;
            }
        }
        Time.time = (float)now;
        Time.deltaTime = (float)FrameSeconds;
        SendAll("Update");
        foreach (var routine in routines.ToArray()) {
            if (!routine.Owner || !routine.Owner.gameObject.activeInHierarchy) {
                routines.Remove(routine);
            } else if (now >= routine.ResumeAt && !Step(routine)) {
                routines.Remove(routine);
            }
        }
        SendAll("LateUpdate");
    }

    static void SendAll(string message) {
        foreach (var behaviour in GameObject.Live<MonoBehaviour>().Where(b => b.started)) {
            Send(behaviour, message);
        }
    }

    internal static void Wake(GameObject root) {
        foreach (var behaviour in root.GetComponentsInChildren<MonoBehaviour>().Where(b => !b.awoken)) {
            behaviour.awoken = true;
            Send(behaviour, "Awake");
        }
    }

    internal static void StartCoroutine(MonoBehaviour owner, IEnumerator steps) {
        var routine = new Routine(owner, steps);
        if (Step(routine)) {
            routines.Add(routine);
        }
    }

    // A routine resumes once its WaitForSeconds has passed, or on the next frame.
    static bool Step(Routine routine) {
        if (!routine.Steps.MoveNext()) {
            return false;
        }
        routine.ResumeAt = now + (routine.Steps.Current is WaitForSeconds wait ? wait.seconds - 1e-9 : 1e-9);
        return true;
    }

    // Messages are found by name, private ones included; Awake comes even to a disabled behaviour.
    static void Send(MonoBehaviour target, string message) {
        if (!target || !target.gameObject.activeInHierarchy || !target.enabled && message != "Awake") {
            return;
        }
        var key = (target.GetType(), message);
        if (!messages.TryGetValue(key, out var method)) {
            for (var type = key.Item1; method == null && type != typeof(MonoBehaviour); type = type.BaseType) {
                method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
            }
            messages[key] = method;
        }
        method?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
    }
}
