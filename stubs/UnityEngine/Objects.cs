// Stand-in for Unity (UnityEngine): objects, game objects, components, behaviours and transforms. Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine;

/// A destroyed object equals null, as in Unity.
public class Object {
    private string objectName = "";
    [NonSerialized] internal bool destroyed;
    /// Destroy's queue, carried out at the end of Host.Frame.
    internal static readonly List<Object> doomed = new();

    public virtual string name { get => objectName; set => objectName = value; }

    public static implicit operator bool(Object o) => o is not null && !o.destroyed;
    public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;
    public static bool operator !=(Object a, Object b) => !(a == b);
    public override bool Equals(object o) => o is Object x ? this == x : o is null && !this;
    public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
    public override string ToString() => name + " (" + GetType().FullName + ")";

    public static void Destroy(Object o) { if (o) doomed.Add(o); }
    public static void DestroyImmediate(Object o) { if (o) o.Die(); }
    /// <summary>
    /// Does nothing here, whereas Unity keeps the object alive when a new scene loads.
    /// </summary>
    public static void DontDestroyOnLoad(Object o) { }
    internal virtual void Die() => destroyed = true;

    /// <summary>
    /// Only components on active game objects are searched. FindObjectsOfType&lt;GameObject&gt; or
    /// a ScriptableObject type therefore gives an empty array here, unlike Unity, which returns
    /// those objects too.
    /// </summary>
    public static T[] FindObjectsOfType<T>() where T : Object =>
        GameObject.all.Where(g => g && g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();

    public static T Instantiate<T>(T original) where T : Object => Clone(original, null, true, null, default);
    public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, false, null, default);
    public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
        Clone(original, parent, worldPositionStays, null, default);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object =>
        Clone(original, parent, true, position, rotation);

    /// A game object's copy takes its whole tree, every component's fields, with the references
    /// inside the tree turned to the copy's; UnityEvents come fresh and empty.
    static T Clone<T>(T original, Transform parent, bool stays, Vector3? at, Quaternion turn) where T : Object {
        var go = original as GameObject ?? (original as Component)?.gameObject;
        if (go is null) {
            // A plain object is copied by MemberwiseClone, so lists and other reference fields
            // stay shared with the original. Unity copies the serialized data instead.
            var o = (T)((Object)original).MemberwiseClone();
            o.name = original.name + "(Clone)";
            return o;
        }
        var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
        var copy = GameObject.Copy(go, map);
        copy.name = go.name + "(Clone)";
        foreach (var (from, to) in map)
            if (from is Component) CopyFields(from, to, map);
        var t = copy.transform;
        if (at.HasValue) { t.localPosition = at.Value; t.localRotation = turn; }
        else if (stays) { t.localPosition = go.transform.position; t.localRotation = go.transform.rotation; t.localScale = go.transform.lossyScale; }
        t.SetParent(parent, stays);
        copy.SyncTree();
        return (T)map[original];
    }

    static void CopyFields(Object from, Object to, Dictionary<Object, Object> map) {
        for (var t = from.GetType(); t != typeof(Object); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (!f.IsDefined(typeof(NonSerializedAttribute))) f.SetValue(to, Remap(f.GetValue(from), map));
    }

    static object Remap(object v, Dictionary<Object, Object> map) {
        switch (v) {
            case Object o: return map.TryGetValue(o, out var m) ? m : o;
            // Unity keeps an event's persistent listeners on Instantiate; here the copy's event
            // always starts with none.
            case UnityEventBase e: return Activator.CreateInstance(e.GetType());
            case Array a when typeof(Object).IsAssignableFrom(a.GetType().GetElementType()):
                var array = (Array)a.Clone();
                for (int i = 0; i < array.Length; i++) array.SetValue(Remap(a.GetValue(i), map), i);
                return array;
            case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>)
                              && typeof(Object).IsAssignableFrom(v.GetType().GetGenericArguments()[0]):
                var list = (IList)Activator.CreateInstance(v.GetType());
                foreach (var x in l) list.Add(Remap(x, map));
                return list;
            default: return v;
        }
    }
}

public class ScriptableObject : Object {
    /// <summary>
    /// Only constructs the instance; Unity's CreateInstance also calls the object's Awake and
    /// OnEnable.
    /// </summary>
    public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
}

public sealed class GameObject : Object {
    /// Every game object made, in creation order; Host.Frame drops the destroyed ones.
    internal static readonly List<GameObject> all = new();
    [NonSerialized] internal readonly List<Component> components = new();
    private bool active = true;
    public int layer;

    GameObject(string name, Transform t) {
        this.name = name;
        all.Add(this);
        Attach(t);
    }

    public GameObject(string name, params Type[] components)
        : this(name, components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform()) {
        foreach (var t in components)
            if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
    }

    public Transform transform => (Transform)components[0];
    public bool activeSelf => active;
    public bool activeInHierarchy => active && (transform.parentT is null || transform.parentT.go.activeInHierarchy);

    public void SetActive(bool value) {
        if (active == value) return;
        bool was = activeInHierarchy;
        active = value;
        if (was != activeInHierarchy) SyncTree();
    }

    void Attach(Component c) {
        c.go = this;
        components.Add(c);
        if (c is Behaviour b && Behaviour.Ticks(c.GetType())) Behaviour.ticking.Add(b);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type) {
        if (type == typeof(RectTransform) && transform is not RectTransform) return transform.ToRect();
        // RequireComponent and DisallowMultipleComponent are ignored here, unlike Unity, which
        // adds required components first and refuses a disallowed duplicate.
        var c = (Component)Activator.CreateInstance(type, true);
        Attach(c);
        (c as Behaviour)?.Sync();
        return c;
    }

    internal void SwapTransform(RectTransform rt) { rt.go = this; components[0] = rt; }

    public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
    public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
    public T[] GetComponents<T>() => components.OfType<T>().ToArray();
    public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

    /// Depth first, this object first; inactive parts only when asked for.
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
        var list = new List<T>();
        if (includeInactive || activeInHierarchy) Collect(list, includeInactive);
        return list.ToArray();
    }

    internal void Collect<T>(List<T> list, bool inactive) {
        list.AddRange(components.OfType<T>());
        foreach (var c in transform.children)
            if (inactive || c.go.active) c.go.Collect(list, inactive);
    }

    public T GetComponentInParent<T>(bool includeInactive = false) {
        for (var t = transform; t is not null; t = t.parentT) {
            if (!includeInactive && !t.go.activeInHierarchy) continue;
            var c = t.go.GetComponent<T>();
            if (c != null) return c;
        }
        return default;
    }

    /// Brings every behaviour of the tree in line with its active state: Awake, OnEnable, OnDisable.
    internal void SyncTree() {
        var list = new List<Behaviour>();
        Collect(list, false);
        foreach (var b in list) b.Sync();
    }

    internal override void Die() {
        if (destroyed) return;
        var list = new List<Behaviour>();
        Collect(list, true);
        foreach (var b in list) b.Off();
        foreach (var b in list) if (b.awoken) b.Call("OnDestroy");
        var t = transform;
        t.parentT?.children.Remove(t);
        t.parentT = null;
        Mark();
    }

    void Mark() {
        destroyed = true;
        foreach (var c in components) c.destroyed = true;
        foreach (var c in transform.children) c.go.Mark();
    }

    /// The copy of a tree, every component made anew but no field copied yet.
    internal static GameObject Copy(GameObject src, Dictionary<Object, Object> map) {
        GameObject go = null;
        foreach (var c in src.components) {
            var copy = (Component)Activator.CreateInstance(c.GetType(), true);
            if (go is null) go = new GameObject(src.name, (Transform)copy) { active = src.active, layer = src.layer };
            else go.Attach(copy);
            map[c] = copy;
        }
        map[src] = go;
        foreach (var child in src.transform.children) {
            var t = Copy(child.go, map).transform;
            t.parentT = go.transform;
            go.transform.children.Add(t);
        }
        return go;
    }
}

public class Component : Object {
    [NonSerialized] internal GameObject go;
    public GameObject gameObject => go;
    public Transform transform => go.transform;
    public override string name { get => go.name; set => go.name = value; }
    public Component GetComponent(Type type) => go.GetComponent(type);
    public T GetComponent<T>() => go.GetComponent<T>();
    public T[] GetComponents<T>() => go.GetComponents<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
    public T GetComponentInParent<T>(bool includeInactive = false) => go.GetComponentInParent<T>(includeInactive);

    internal override void Die() {
        // Destroying a Transform is silently ignored here, whereas Unity logs an error.
        if (destroyed || this is Transform) return;
        go.components.Remove(this);
        destroyed = true;
    }
}

/// A component that can be enabled; its messages (Awake, OnEnable, Start, Update, LateUpdate,
/// OnDisable, OnDestroy) are found by name on its class and its bases, at any access level.
public class Behaviour : Component {
    /// Behaviours with Start, Update or LateUpdate, in creation order.
    internal static readonly List<Behaviour> ticking = new();
    static readonly Dictionary<(Type, string), MethodInfo> messages = new();
    private bool enabledSelf = true;
    [NonSerialized] internal bool awoken, on, started;

    public bool enabled { get => enabledSelf; set { if (enabledSelf == value) return; enabledSelf = value; Sync(); } }
    public bool isActiveAndEnabled => on;

    /// What the engine does for its own components as they wake, before their Awake.
    internal virtual void Wake() { }

    internal void Sync() {
        if (destroyed) return;
        if (!awoken && go.activeInHierarchy) {
            awoken = true;
            Wake();
            Call("Awake");
            if (destroyed) return;
        }
        bool want = awoken && enabledSelf && go.activeInHierarchy;
        if (want == on) return;
        on = want;
        Call(want ? "OnEnable" : "OnDisable");
    }

    internal void Off() {
        if (!on) return;
        on = false;
        Call("OnDisable");
    }

    internal override void Die() {
        if (destroyed) return;
        Off();
        if (awoken) Call("OnDestroy");
        base.Die();
    }

    internal static bool Ticks(Type t) => Message(t, "Start") != null || Message(t, "Update") != null || Message(t, "LateUpdate") != null;

    static MethodInfo Message(Type type, string name) {
        if (messages.TryGetValue((type, name), out var m)) return m;
        for (var t = type; m == null && t != typeof(Behaviour); t = t.BaseType)
            m = t.GetMethod(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
        return messages[(type, name)] = m;
    }

    /// An exception in a message is logged and the frame goes on, as in Unity.
    internal void Call(string name) {
        var m = Message(GetType(), name);
        if (m == null) return;
        try { m.Invoke(this, null); }
        catch (TargetInvocationException e) { Host.Report(e.InnerException); }
    }
}

public class MonoBehaviour : Behaviour { }

public class Transform : Component, IEnumerable {
    [NonSerialized] internal Transform parentT;
    [NonSerialized] internal List<Transform> children = new();
    private Vector3 localPositionValue;
    private Quaternion localRotationValue = Quaternion.identity;
    private Vector3 localScaleValue = Vector3.one;

    internal Transform() { }

    public Transform parent { get => parentT; set => SetParent(value); }
    public virtual Vector3 localPosition { get => localPositionValue; set => localPositionValue = value; }
    public Quaternion localRotation { get => localRotationValue; set => localRotationValue = value; }
    public Vector3 localScale { get => localScaleValue; set => localScaleValue = value; }

    public Matrix4x4 localToWorldMatrix {
        get {
            var local = Matrix4x4.TRS(localPosition, localRotationValue, localScaleValue);
            return parentT is null ? local : parentT.localToWorldMatrix * local;
        }
    }
    public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

    public Vector3 position {
        get => localToWorldMatrix.GetColumn(3);
        set => localPosition = parentT is null ? value : parentT.InverseTransformPoint(value);
    }
    public Quaternion rotation {
        get => parentT is null ? localRotationValue : parentT.rotation * localRotationValue;
        set => localRotationValue = parentT is null ? value : Quaternion.Inverse(parentT.rotation) * value;
    }
    public Vector3 lossyScale => localToWorldMatrix.lossyScale;
    public Vector3 forward => rotation * Vector3.forward;

    public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
    public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);
    public void LookAt(Vector3 target) => rotation = Quaternion.LookRotation(target - position);

    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];
    public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

    /// A path of names below this one, "a/b"; null when a step has no such child.
    public Transform Find(string path) {
        var t = this;
        foreach (var step in path.Split('/')) {
            t = t.children.FirstOrDefault(c => c.name == step);
            if (t is null) return null;
        }
        return t;
    }

    public void SetParent(Transform p, bool worldPositionStays = true) {
        if (ReferenceEquals(p, parentT)) return;
        bool was = go.activeInHierarchy;
        Vector3 at = default, scale = default;
        Quaternion turn = default;
        if (worldPositionStays) { at = position; turn = rotation; scale = lossyScale; }
        parentT?.children.Remove(this);
        parentT = p;
        p?.children.Add(this);
        if (worldPositionStays) {
            position = at;
            rotation = turn;
            var by = p is null ? Vector3.one : p.lossyScale;
            localScale = new Vector3(scale.x / by.x, scale.y / by.y, scale.z / by.z);
        }
        if (was != go.activeInHierarchy) go.SyncTree();
    }

    /// <summary>
    /// A root always gives 0 here; Unity gives its index among the scene's root objects.
    /// </summary>
    public int GetSiblingIndex() => parentT?.children.IndexOf(this) ?? 0;

    public void SetSiblingIndex(int index) {
        // Roots are not reordered here, whereas Unity moves them among the scene's root objects.
        if (parentT is null) return;
        var list = parentT.children;
        list.Remove(this);
        list.Insert(Math.Clamp(index, 0, list.Count), this);
    }

    public void SetAsFirstSibling() => SetSiblingIndex(0);
    public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

    /// AddComponent<RectTransform> on a plain object: a RectTransform takes this one's place in the tree.
    internal RectTransform ToRect() {
        var rt = new RectTransform { parentT = parentT, children = children, localPosition = localPositionValue, localRotation = localRotationValue, localScale = localScaleValue };
        if (parentT is not null) parentT.children[parentT.children.IndexOf(this)] = rt;
        foreach (var c in children) c.parentT = rt;
        go.SwapTransform(rt);
        destroyed = true;
        return rt;
    }
}
