using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CraftMenu;

/// <summary>
/// What runs the window: the driver on the game's frame, the wheel's steps, and the grab strips that
/// resize it.
/// </summary>
internal static partial class Window
{
    private static RectTransform divider;

    /// <summary>Screen pixels per canvas unit, where the game's frame is drawn.</summary>
    private static float CanvasScale()
    {
        var canvas = frame.GetComponentInParent<Canvas>();
        return canvas != null ? canvas.rootCanvas.scaleFactor : 1f;
    }

    /// <summary>
    /// Runs with the game's frames: the warm-up before the first open, the build one step a frame
    /// while the inventory is shown, then the upkeep of the ready window.
    /// </summary>
    private sealed class Driver : MonoBehaviour
    {
        /// <summary>The screen's width, height and scale the sizes were computed for; zero before the first look.</summary>
        private static Vector3 watched;

        internal static void Unwatch() { watched = Vector3.zero; }

        private void Update()
        {
            try
            {
                Prepare();
                if (!InventoryGui.IsVisible()) return;
                if (!Ready) { BuildStep(); return; }
                // The game shows its own parts again on its own refreshes.
                HideGameParts();
                Fold();
                AlignStrip();
                UpdateRepair();
                UpdateProgress();
                // The texts taken from the game (names, counts, the card) follow a new language too.
                bool relabel = saidRussian.HasValue && saidRussian != Plugin.Russian;
                SayAgain();
                if (relabel) OnGameList();
                ColumnsByWheel();
                Preview.Update(Time.unscaledDeltaTime);
                if (Craft.BatchHeld != shownBatch) RefreshCard();
                var screen = new Vector3(Screen.width, Screen.height, CanvasScale());
                if (screen != watched)
                {
                    // The first look only takes note; a later change rebuilds at the new sizes.
                    bool first = watched == Vector3.zero;
                    watched = screen;
                    if (!first) Resize();
                }
            }
            catch (Exception e) { Plugin.Warn("window: " + e.Message); }
        }
    }

    /// <summary>
    /// The mouse wheel over a scroll area, by a step of our own: the area's own sensitivity is 0.
    /// </summary>
    private sealed class Wheel : MonoBehaviour, IScrollHandler
    {
        private ScrollRect scroll;
        private Func<float> step;

        internal static void On(ScrollRect scroll, Func<float> step)
        {
            var wheel = scroll.gameObject.AddComponent<Wheel>();
            wheel.scroll = scroll;
            wheel.step = step;
        }

        public void OnScroll(PointerEventData e)
        {
            if (scroll.content == null || scroll.viewport == null) return;
            // Ctrl + wheel over the grid in grid view changes its columns (ColumnsByWheel) instead.
            if (scroll == gridScroll && WheelSetsColumns) return;
            // A notch up (+1) moves towards the top, or the left; the normalized position raises
            // onValueChanged, so the grid binds the cards it reaches.
            float by = e.scrollDelta.y * step();
            if (scroll.vertical)
            {
                float room = scroll.content.rect.height - scroll.viewport.rect.height;
                if (room > 0f) scroll.verticalNormalizedPosition = Mathf.Clamp01(scroll.verticalNormalizedPosition + by / room);
            }
            else
            {
                float room = scroll.content.rect.width - scroll.viewport.rect.width;
                if (room > 0f) scroll.horizontalNormalizedPosition = Mathf.Clamp01(scroll.horizontalNormalizedPosition - by / room);
            }
        }
    }

    /// <summary>
    /// A grab strip: on an edge or a corner of the window (X and Y, -1, 0 or 1, the way it resizes),
    /// or, with both 0, on the border between the grid and the card.
    /// </summary>
    internal sealed class Edge : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler,
        IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        internal int X, Y;
        internal Image Line;
        private static Edge held;
        private bool over;
        private Vector2 moved;
        private float w, h, r, from;

        private bool Divider => X == 0 && Y == 0;

        public void OnPointerEnter(PointerEventData e) { over = true; Light(); }
        public void OnPointerExit(PointerEventData e) { over = false; Light(); }
        private void Light() { if (Line != null) Line.enabled = over || held == this; }

        public void OnPointerClick(PointerEventData e)
        {
            if (e.clickCount != 2) return;
            if (Divider) Plugin.CardWidth.Value = 0;
            else DefaultSize();
        }

        public void OnBeginDrag(PointerEventData e)
        {
            Done();
            held = this;
            moved = Vector2.zero;
            from = cardWidth;
            w = W; h = H; r = raise;
            Light();
        }

        public void OnDrag(PointerEventData e)
        {
            if (held != this || root == null) return;
            moved += e.delta / CanvasScale();
            if (Divider)
            {
                // The card grows as the border moves left.
                cardWidth = CardFit(from - moved.x);
                Layout();
                PlaceDivider();
                return;
            }
            Fit(W + X * moved.x, H + Y * moved.y, raise + (Y > 0 ? moved.y : 0f), out w, out h, out r);
            wantH = h;
            wantRaise = r;
            // The outline follows at once; the window is built anew at its size when the drag ends.
            float shift = float.IsNaN(shownShift) ? 0f : shownShift;
            root.offsetMin = new Vector2(shift - (X < 0 ? w - W : 0f), -(h - H0 - r));
            root.offsetMax = new Vector2(shift + (X > 0 ? w - W : 0f), r);
        }

        public void OnEndDrag(PointerEventData e)
        {
            if (held != this) return;
            held = null;
            Light();
            // AlignStrip puts the outline back where no setting changes below.
            shownShift = float.NaN;
            if (Divider) { Plugin.CardWidth.Value = (int)cardWidth; return; }
            // Each change rebuilds the window at the size it was given.
            if (X != 0) Plugin.WindowWidth.Value = (int)w;
            if (Y != 0)
            {
                Plugin.WindowHeight.Value = (int)h;
                Plugin.WindowRaise.Value = (int)r;
            }
        }

        /// <summary>Ends a drag in progress; what it moved is not kept.</summary>
        internal static void Done()
        {
            if (held == null) return;
            var edge = held;
            held = null;
            edge.Light();
            shownShift = float.NaN;
        }
    }

    /// <summary>A grab strip's see-through catcher and its highlight line, shown while the strip is hovered or dragged.</summary>
    private static Image GrabLine(RectTransform grab)
    {
        // A fully transparent image still gives the strip something to catch the pointer on.
        grab.gameObject.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0f);
        var line = Rect(grab, "line").gameObject.AddComponent<Image>();
        line.sprite = FlatSprite();
        line.type = Image.Type.Sliced;
        line.color = new Color(1f, 0.75f, 0.3f, 0.85f);
        line.raycastTarget = false;
        return line;
    }

    /// <summary>The grab strip on the border between the grid and the card.</summary>
    private static void BuildDivider()
    {
        divider = Rect(body, "divider");
        var line = GrabLine(divider);
        float band = Mathf.Max(8f, S(10f));
        Stretch(line.rectTransform, band / 2f - 1f, 0f, band / 2f - 1f, 0f);
        line.enabled = false;
        divider.gameObject.AddComponent<Edge>().Line = line;
        var tooltip = divider.gameObject.AddComponent<UITooltip>();
        tooltip.m_tooltipPrefab = TooltipPrefab();
        tooltip.m_text = Plugin.T("Тяните, чтобы изменить ширину карточки; двойной щелчок — по умолчанию", "Drag to change the card's width; double click - the default");
        PlaceDivider();
    }

    /// <summary>The strip sits in the gap on the card's left.</summary>
    private static void PlaceDivider()
    {
        divider.anchorMin = new Vector2(1f, 0f);
        divider.anchorMax = new Vector2(1f, 1f);
        divider.pivot = new Vector2(0.5f, 0.5f);
        divider.anchoredPosition = new Vector2(-(cardWidth + Gap / 2f), 0f);
        divider.sizeDelta = new Vector2(Mathf.Max(8f, S(10f)), 0f);
    }

    /// <summary>The station the player crafts at, in the header: its icon, name and level; by hand, none.</summary>
    private static void ShowStation()
    {
        var station = Player.m_localPlayer != null ? Player.m_localPlayer.GetCurrentCraftingStation() : null;
        stationIcon.sprite = station != null ? station.m_icon : null;
        stationIcon.enabled = stationIcon.sprite != null;
        Set(stationName, station != null ? Localization.instance.Localize(station.m_name) : "");
        Set(stationLevel, station != null ? Plugin.T("Уровень ", "Level ") + station.GetLevel(true) : "");
    }

    /// <summary>The window's default size, as a double click on an edge gives it.</summary>
    internal static void DefaultSize()
    {
        Plugin.WindowWidth.Value = 0;
        Plugin.WindowHeight.Value = 0;
        Plugin.WindowRaise.Value = 0;
    }
}
