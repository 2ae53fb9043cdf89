// Stand-in for Unity's UI (UnityEngine.UI): graphics, selectables, scrolling, layout parts and the content size fitter. Not Unity's code.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI;

public class Graphic : MonoBehaviour {
    public Color color = Color.white;
    public Material material;
    public bool raycastTarget = true;
    public RectTransform rectTransform => transform as RectTransform;
}

public class Image : Graphic {
    public enum Type { Simple, Sliced, Tiled, Filled }
    public Sprite sprite;
    public Type type;
    public bool preserveAspect;
    public float pixelsPerUnitMultiplier = 1f;
}

public class RawImage : Graphic {
    public Texture texture;
}

public struct ColorBlock {
    public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
    public float colorMultiplier;

    public static ColorBlock defaultColorBlock => new() {
        normalColor = Color.white,
        highlightedColor = new(0.96f, 0.96f, 0.96f),
        pressedColor = new(0.78f, 0.78f, 0.78f),
        selectedColor = new(0.96f, 0.96f, 0.96f),
        disabledColor = new(0.78f, 0.78f, 0.78f, 0.5f),
        colorMultiplier = 1f,
    };
}

public struct SpriteState {
    public Sprite highlightedSprite, pressedSprite, selectedSprite, disabledSprite;
}

public class Selectable : MonoBehaviour {
    public enum Transition { None, ColorTint, SpriteSwap, Animation }
    public bool interactable = true;
    public Transition transition = Transition.ColorTint;
    public ColorBlock colors = ColorBlock.defaultColorBlock;
    public SpriteState spriteState;
    public Graphic targetGraphic;
    public Image image { get => targetGraphic as Image; set => targetGraphic = value; }

    /// Its own graphic by default, taken as it wakes.
    internal override void Wake() { if (targetGraphic == null) targetGraphic = GetComponent<Graphic>(); }

    /// Its own flag and every enabled CanvasGroup up the parents, up to one that ignores its parents'.
    public bool IsInteractable() {
        if (!interactable) return false;
        for (var t = transform; t != null; t = t.parent)
            foreach (var g in t.GetComponents<CanvasGroup>()) {
                if (!g.enabled) continue;
                if (!g.interactable) return false;
                if (g.ignoreParentGroups) return true;
            }
        return true;
    }
}

public class Button : Selectable, IPointerClickHandler {
    public UnityEvent onClick = new();

    public void OnPointerClick(PointerEventData eventData) {
        if (isActiveAndEnabled && IsInteractable()) onClick.Invoke();
    }
}

public class Scrollbar : Selectable {
    public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
    public RectTransform handleRect;
    public Direction direction;
    /// <summary>
    /// A plain field: setting it neither moves the handle nor raises any event, unlike Unity's
    /// Scrollbar.value.
    /// </summary>
    public float value;
}

/// Scrolls content laid as here: vertical content hangs from the viewport's top (anchoredPosition.y
/// from 0 down to the hidden height), horizontal content starts at its left (x from 0 to minus the
/// hidden width).
public class ScrollRect : MonoBehaviour, IScrollHandler {
    public enum MovementType { Unrestricted, Elastic, Clamped }
    public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }

    public RectTransform content, viewport;
    public bool horizontal = true, vertical = true;
    public MovementType movementType = MovementType.Elastic;
    public float scrollSensitivity = 1f;
    /// <summary>
    /// Only stored; no inertia moves the content here, unlike Unity.
    /// </summary>
    public Vector2 velocity;
    public Scrollbar horizontalScrollbar, verticalScrollbar;
    public ScrollbarVisibility horizontalScrollbarVisibility, verticalScrollbarVisibility;
    public UnityEvent<Vector2> onValueChanged = new();
    [NonSerialized] Vector2 reported;

    /// How far the content can move on each axis: its size past the viewport's.
    Vector2 Room {
        get {
            var d = content.rect.size - (viewport != null ? viewport : (RectTransform)transform).rect.size;
            return new Vector2(Mathf.Max(0f, d.x), Mathf.Max(0f, d.y));
        }
    }

    public float horizontalNormalizedPosition {
        get { float r = Room.x; return r > 0f ? -content.anchoredPosition.x / r : 0f; }
        set => Move(new Vector2(-value * Room.x, content.anchoredPosition.y));
    }

    public float verticalNormalizedPosition {
        get { float r = Room.y; return r > 0f ? 1f - content.anchoredPosition.y / r : 0f; }
        set => Move(new Vector2(content.anchoredPosition.x, (1f - value) * Room.y));
    }

    public Vector2 normalizedPosition {
        get => new(horizontalNormalizedPosition, verticalNormalizedPosition);
        set { horizontalNormalizedPosition = value.x; verticalNormalizedPosition = value.y; }
    }

    public void OnScroll(PointerEventData data) {
        var d = data.scrollDelta;
        d.y *= -1f;
        if (vertical && !horizontal) { if (Mathf.Abs(d.x) > Mathf.Abs(d.y)) d.y = d.x; d.x = 0f; }
        if (horizontal && !vertical) { if (Mathf.Abs(d.y) > Mathf.Abs(d.x)) d.x = d.y; d.y = 0f; }
        Move(content.anchoredPosition + d * scrollSensitivity);
    }

    /// Kept within the room unless unrestricted; a move is announced once.
    void Move(Vector2 p) {
        // Elastic acts like Clamped here: the content never goes past its bounds and springs back,
        // as it does in Unity.
        if (movementType != MovementType.Unrestricted) {
            var r = Room;
            p = new Vector2(Mathf.Clamp(p.x, -r.x, 0f), Mathf.Clamp(p.y, 0f, r.y));
        }
        content.anchoredPosition = p;
        if (p == reported) return;
        reported = p;
        onValueChanged.Invoke(normalizedPosition);
    }

    /// Moves made to the content from outside are kept in bounds and announced too.
    void LateUpdate() { if (content != null) Move(content.anchoredPosition); }
}

public abstract class LayoutGroup : MonoBehaviour {
    public RectOffset padding = new();
    public TextAnchor childAlignment;
}

public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup {
    public float spacing;
    public bool childForceExpandWidth = true, childForceExpandHeight = true, childControlWidth = true, childControlHeight = true;
}

public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

public class GridLayoutGroup : LayoutGroup {
    public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
    public Vector2 cellSize = new(100f, 100f), spacing;
    public Constraint constraint;
    public int constraintCount = 2;
}

public class LayoutElement : MonoBehaviour {
    public float minWidth = -1f, minHeight = -1f, preferredWidth = -1f, preferredHeight = -1f, flexibleWidth = -1f, flexibleHeight = -1f;
    public bool ignoreLayout;
}

/// Only the preferred size along a horizontal or vertical group's own axis is worked out; Host.Frame
/// refits every fitter at the frame's end.
public class ContentSizeFitter : MonoBehaviour {
    public enum FitMode { Unconstrained, MinSize, PreferredSize }
    public FitMode horizontalFit, verticalFit;

    internal void Fit() {
        var group = GetComponent<HorizontalOrVerticalLayoutGroup>();
        if (group == null) return;
        bool across = group is HorizontalLayoutGroup;
        if ((across ? horizontalFit : verticalFit) != FitMode.PreferredSize) return;
        float size = across ? group.padding.horizontal : group.padding.vertical;
        int n = 0;
        foreach (Transform child in transform) {
            var e = child.GetComponent<LayoutElement>();
            if (!child.gameObject.activeSelf || e != null && e.ignoreLayout) continue;
            // A child without a LayoutElement adds nothing but spacing here; in Unity its
            // preferred size would come from its own layout parts, such as an image or text.
            if (e != null) size += Mathf.Max(0f, across ? Mathf.Max(e.minWidth, e.preferredWidth) : Mathf.Max(e.minHeight, e.preferredHeight));
            n++;
        }
        size += group.spacing * Mathf.Max(0, n - 1);
        ((RectTransform)transform).SetSizeWithCurrentAnchors(across ? RectTransform.Axis.Horizontal : RectTransform.Axis.Vertical, size);
    }
}

public static class LayoutRebuilder {
    /// <summary>
    /// Refits at once here; Unity defers the rebuild to the next layout pass.
    /// </summary>
    public static void MarkLayoutForRebuild(RectTransform rect) => ForceRebuildLayoutImmediate(rect);

    public static void ForceRebuildLayoutImmediate(RectTransform rect) {
        var fitter = rect.GetComponent<ContentSizeFitter>();
        // Only this rect's own fitter runs. No group places its children and no child layout is
        // rebuilt, unlike Unity.
        if (fitter != null) fitter.Fit();
    }
}

/// <summary>
/// Empty here: nothing is clipped, unlike Unity's RectMask2D.
/// </summary>
public class RectMask2D : MonoBehaviour { }

public class GraphicRaycaster : MonoBehaviour { }

public class Outline : MonoBehaviour {
    public Color effectColor = new(0f, 0f, 0f, 0.5f);
    public Vector2 effectDistance = new(1f, -1f);
    public bool useGraphicAlpha = true;
}
