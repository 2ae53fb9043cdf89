// Stand-in for Unity (UnityEngine): RectTransform, Canvas, CanvasGroup and RectTransformUtility. Not Unity's code.
namespace UnityEngine;

/// A rectangle laid on its parent's: anchors, pivot, anchoredPosition and sizeDelta; its
/// localPosition follows from them (under a plain parent the parent's rect counts as empty).
public sealed class RectTransform : Transform {
    public enum Axis { Horizontal, Vertical }

    public Vector2 anchorMin = new(0.5f, 0.5f), anchorMax = new(0.5f, 0.5f), pivot = new(0.5f, 0.5f);
    public Vector2 anchoredPosition, sizeDelta = new(100f, 100f);

    internal RectTransform() { }

    Rect Outer => parent is RectTransform p ? p.rect : default;

    public Rect rect {
        get {
            var size = Vector2.Scale(Outer.size, anchorMax - anchorMin) + sizeDelta;
            return new Rect(-Vector2.Scale(pivot, size), size);
        }
    }

    public Vector2 offsetMin {
        get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
        set { var max = offsetMax; sizeDelta = max - value; anchoredPosition = value + Vector2.Scale(sizeDelta, pivot); }
    }

    public Vector2 offsetMax {
        get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
        set { var min = offsetMin; sizeDelta = value - min; anchoredPosition = min + Vector2.Scale(sizeDelta, pivot); }
    }

    public override Vector3 localPosition {
        get {
            var o = Outer;
            var at = o.min + Vector2.Scale(o.size, anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot)) + anchoredPosition;
            return new Vector3(at.x, at.y, base.localPosition.z);
        }
        set {
            var now = localPosition;
            anchoredPosition += new Vector2(value.x - now.x, value.y - now.y);
            base.localPosition = new Vector3(0f, 0f, value.z);
        }
    }

    public void SetSizeWithCurrentAnchors(Axis axis, float size) {
        int i = (int)axis;
        var d = sizeDelta;
        d[i] = size - Outer.size[i] * (anchorMax[i] - anchorMin[i]);
        sizeDelta = d;
    }

    /// Bottom left, top left, top right, bottom right, in world space.
    public void GetWorldCorners(Vector3[] corners) {
        var r = rect;
        corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
        corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
        corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
        corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
    }
}

public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

public sealed class Canvas : Behaviour {
    public RenderMode renderMode;
    public Camera worldCamera;
    public float scaleFactor = 1f;

    /// The top-most canvas up the parents, this one when there is none above.
    public Canvas rootCanvas {
        get {
            var top = this;
            for (var t = transform.parent; t != null; t = t.parent) {
                var c = t.GetComponent<Canvas>();
                if (c != null) top = c;
            }
            return top;
        }
    }
}

public sealed class CanvasGroup : Behaviour {
    public float alpha = 1f;
    public bool interactable = true, blocksRaycasts = true, ignoreParentGroups;
}

public static class RectTransformUtility {
    /// World units are screen pixels here (an overlay canvas at scale 1), so the camera is not needed.
    public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
        rect.rect.Contains(rect.InverseTransformPoint(screenPoint));
}
