// Stand-in for Unity (UnityEngine): the engine's loop and pointer as the host drives them, time, input, screen and GUILayout. Not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine;

/// What the engine does between frames, and the pointer's events delivered as ExecuteEvents does.
public static class Host {
    /// The scene's top objects, in creation order.
    public static GameObject[] Roots => GameObject.all.Where(g => g && g.transform.parent is null).ToArray();

    /// Time moves on; Start and Update, then LateUpdate, for every behaviour active and enabled
    /// (those of this moment, in creation order); the fitters refit; the wheel's delta goes back to
    /// zero; the Destroys asked for are carried out.
    public static void Frame(float dt) {
        Time.unscaledDeltaTime = dt;
        Time.deltaTime = dt * Time.timeScale;
        Time.unscaledTime += dt;
        Time.time += Time.deltaTime;
        Time.frameCount++;
        GameObject.all.RemoveAll(g => g.destroyed);
        Behaviour.ticking.RemoveAll(b => b.destroyed);
        var now = Behaviour.ticking.ToArray();
        foreach (var b in now) {
            if (!b.on) continue;
            if (!b.started) { b.started = true; b.Call("Start"); }
            if (b.on) b.Call("Update");
        }
        foreach (var b in now) if (b.on && b.started) b.Call("LateUpdate");
        foreach (var f in Object.FindObjectsOfType<ContentSizeFitter>()) if (f.enabled) f.Fit();
        Input.mouseScrollDelta = Vector2.zero;
        while (Object.doomed.Count > 0) {
            var o = Object.doomed[0];
            Object.doomed.RemoveAt(0);
            o.Die();
        }
    }

    public static GameObject Click(GameObject target, int clickCount = 1) {
        var e = At(target);
        e.clickCount = clickCount;
        return Send<IPointerClickHandler>(Owner<IPointerClickHandler>(target), h => h.OnPointerClick(e));
    }

    public static GameObject Enter(GameObject target) {
        var e = At(target);
        return Send<IPointerEnterHandler>(Owner<IPointerEnterHandler>(target), h => h.OnPointerEnter(e));
    }

    public static GameObject Exit(GameObject target) {
        var e = At(target);
        return Send<IPointerExitHandler>(Owner<IPointerExitHandler>(target), h => h.OnPointerExit(e));
    }

    /// Begin drag, one drag by delta, end drag, all to the object that takes the drag.
    public static GameObject Drag(GameObject target, Vector2 delta) {
        var e = At(target);
        var go = Owner<IDragHandler>(target);
        Send<IBeginDragHandler>(go, h => h.OnBeginDrag(e));
        e.delta = delta;
        e.position += delta;
        Input.mousePosition = e.position;
        Send<IDragHandler>(go, h => h.OnDrag(e));
        return Send<IEndDragHandler>(go, h => h.OnEndDrag(e));
    }

    /// The wheel over the target; Input.mouseScrollDelta holds it until the frame's end.
    public static GameObject Scroll(GameObject target, Vector2 scrollDelta) {
        var e = At(target);
        e.scrollDelta = scrollDelta;
        Input.mouseScrollDelta = scrollDelta;
        return Send<IScrollHandler>(Owner<IScrollHandler>(target), h => h.OnScroll(e));
    }

    /// The pointer at the centre of the target's rect, in screen coordinates.
    static PointerEventData At(GameObject target) {
        var t = target.transform;
        Vector2 p = t is RectTransform r ? r.TransformPoint(r.rect.center) : t.position;
        Input.mousePosition = p;
        return new PointerEventData { position = p };
    }

    static T[] Handlers<T>(GameObject go) => go.GetComponents<T>().Where(h => h is not Behaviour b || b.isActiveAndEnabled).ToArray();

    /// The first object, from the target up, with a handler of that kind.
    static GameObject Owner<T>(GameObject target) {
        for (var t = target.transform; t != null; t = t.parent)
            if (Handlers<T>(t.gameObject).Length > 0) return t.gameObject;
        return null;
    }

    static GameObject Send<T>(GameObject go, Action<T> call) {
        if (go == null) return null;
        foreach (var h in Handlers<T>(go)) {
            try { call(h); }
            catch (Exception e) { Report(e); }
        }
        return go;
    }

    internal static void Report(Exception e) => Console.Error.WriteLine("[Error  : Unity Log] " + e);
}

public static class Time {
    public static float deltaTime { get; internal set; }
    public static float unscaledDeltaTime { get; internal set; }
    public static float time { get; internal set; }
    public static float unscaledTime { get; internal set; }
    public static int frameCount { get; internal set; }
    public static float timeScale { get; set; } = 1f;
}

public enum KeyCode {
    None, Backspace, Tab, Return, Escape, Space, Delete,
    Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
    UpArrow, DownArrow, RightArrow, LeftArrow,
    RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
    Mouse0, Mouse1, Mouse2,
}

/// Set by the host.
public static class Input {
    public static readonly HashSet<KeyCode> Held = new();
    public static Vector2 mouseScrollDelta { get; set; }
    public static Vector3 mousePosition { get; set; }
    public static bool GetKey(KeyCode key) => Held.Contains(key);
}

public static class Screen {
    public static int width { get; set; } = 1920;
    public static int height { get; set; } = 1080;
}

public sealed class GUILayoutOption { }

/// The configuration manager's drawer: what the host typed into the field, whether it pressed the button.
public static class GUILayout {
    public static string Typed;
    public static bool Pressed;
    public static string TextField(string text, params GUILayoutOption[] options) => Typed ?? text;
    public static bool Button(string text, params GUILayoutOption[] options) => Pressed;
    public static GUILayoutOption Width(float width) => new();
    public static GUILayoutOption ExpandWidth(bool expand) => new();
}

/// Named by the plug-in's `using Random = UnityEngine.Random`.
public static class Random { }
