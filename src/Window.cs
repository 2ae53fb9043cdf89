using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CraftMenu
{
    /// The game's crafting frame, and the new interface built inside it. The
    /// game's own parts inside the frame are hidden.

    internal static partial class Window
    {
        private static InventoryGui inv;
        private static RectTransform frame;
        private static RectTransform root;
        private static TMP_FontAsset serif, sans, norse;
        private static Material serifMat, sansMat, norseMat;

        private static float W, H, W0, H0, raise, drop, wantH, wantRaise;
        private static float top0;           // top edge, before /size/ or /raise/ moved it
        private static float minW, maxW;     // the range a drag may give the width
        private static float minH;           // ... and the range /height/ may give it
        private static float ceiling, floor; // how far up, and how far down, /raise/ may carry it
        private static float stripLean;       // /centre_strip/'s push, when the clicked centre won't take it
        private static bool? saidRussian;     // the language the labels were last written in

        private static GameObject tooltipPrefab;

        // ----- the interface -----

        private static Image stationIcon;
        private static TMP_Text title, stationLevel, stationName;
        private static Button repair;
        private static HorizontalLayoutGroup tabsRow;
        private static float repairSide;
        private static Button viewGrid, viewList, available, sortButton, favourites;
        private static ScrollRect categoryScroll;
        private static RectTransform toolbar, body, gridArea, pager, card, sortPopup;
        private static Image availableMark;
        private static TMP_InputField search;
        private static TMP_InputField amountField;
        private static TMP_Text sortLabel, total,
                                cardName, cardQuality, cardDesc, cardStats, setTitle, setName, setText,
                                reqTitle, craftLabel, progressText;
        private static RectTransform cardScroll, cardContent, setBlock, reqRow, reqHeader, amountRow, progress;
        private static Scrollbar cardScrollbar;
        private static RectTransform portraitRect;
        private static float portraitTall, portraitShort;   // the two ways the top block sits
        private static float portraitTop;                    // how far below the window's top its icon starts
        private static float nameTop;                        // how far below it the item's name starts
        private static Button previewTick;
        private static Image previewMark;
        private static TMP_Text previewLabel;
        private static bool? tallPortrait;                   // which of them is drawn
        private static Image portraitIcon, setIcon, progressBar, portraitMark;
        private static RawImage portrait;
        private static Button star, variant, craft;
        private static Button minus, plus, progressCancel;

        private static float bodyTop;
        private static bool ready;
        private static int buildStep;
        private static float buildY;     // where the next wrapper is laid
        private static CanvasGroup building; // the part being built, until it has hit first

        private static int prepareStep;
        private static float prepareWait;

        private static RectTransform vneiArea, vneiBar, categoryBand, categoryInk;
        private static float tabsBottom;
        private static Image vneiOursMark;
        private static TMP_Text vneiSortLabel;

        // ----- the grid -----

        private static float cardWidth;
        // The dark backings behind the panels.
        private static RectTransform gridInk, cardInk, toolbarInk;
        private static RectTransform gridContent, gridViewport;
        private static float cellW, cellH, cellGap, nameExtra;
        private static int columns;
        private static ScrollRect gridScroll;
        private static TMP_Text columnCount;
        private static bool scrollToTop;
        private static Recipes.Entry selected, shownEntry;
        private static bool shownBatch;
        private static Recipes.Tab shownTab;
        private static Canvas rootCanvas;

        // ----- the fold-out strip -----

        private static RectTransform foldBar, foldIcon;
        private static TMP_Text foldName;
        private static bool stripOpen, stripTouched;
        private static CanvasGroup stripGroup;

        // ----- sizes -----

        private static float S(float v) { return Mathf.Round(v * K); }

        /// A font size, never below 7.
        private static float F(float v) { return Mathf.Max(7f, Mathf.Round(v * K)); }

        /// A font size that also follows the player's text size.
        private static float FT(float v) { return Mathf.Max(7f, Mathf.Round(v * K * Tx)); }
        /// <summary>
        /// This grows with the text size but never shrinks below S. Example: with K 0.8, S(10) is
        /// 8, which becomes 12 at text size 150 and stays 8 at 50.
        /// </summary>
        private static float SG(float v) { return Mathf.Round(S(v) * Mathf.Max(1f, Tx)); }

        private static float Pad { get { return S(14f); } }
        private static float Gap { get { return S(6f); } }

        public static void Attach(InventoryGui gui)
        {
            Forget();

            inv   = gui;
            Craft.ReadBatch(gui);
            frame = gui.m_crafting;

            // The game's label fonts and their materials are copied, so the new labels match the
            // stock screen.
            serif      = gui.m_recipeName.font;
            serifMat   = gui.m_recipeName.fontSharedMaterial;
            sans       = gui.m_recipeDecription.font;
            sansMat    = gui.m_recipeDecription.fontSharedMaterial;
            norse      = gui.m_craftingStationName.font;
            norseMat   = gui.m_craftingStationName.fontSharedMaterial;

            HideGameParts();
            frame.gameObject.AddComponent<Driver>();

            Plugin.Debug($"window: fonts {serif?.name}, {sans?.name}, {norse?.name}; skin {Skin.Present}");
        }

        private static void HideGameParts()
        {
            foreach (Transform child in frame)
            {
                // The new window, the shade that Size stretches and anything this code added stay
                // visible.
                if (child == root || child.name == "Darken" ||
                    child.name.StartsWith("CraftMenu")) continue;

                // Hidden through a CanvasGroup rather than deactivated, so these objects stay
                // active. The alpha check makes repeat calls write nothing.
                var group = child.GetComponent<CanvasGroup>();
                if (group == null) group = child.gameObject.AddComponent<CanvasGroup>();

                if (group.alpha != 0f)
                {
                    group.alpha          = 0f;
                    group.blocksRaycasts = false;
                    group.interactable   = false;
                }
            }

            // The column holding the game's craft button: its job moved into
            // the window.
            var column = inv.m_craftButton != null ? inv.m_craftButton.transform.parent : null;
            // If the button sat directly in the frame, deactivating its parent would hide the
            // whole frame, the new window included.
            if (column != null && column != frame && column.gameObject.activeSelf)
                column.gameObject.SetActive(false);

            // The interface lies in front of the game's own parts.
            if (root != null && root.GetSiblingIndex() != frame.childCount - 1)
                root.SetAsLastSibling();
        }

        // ----- size and place ----------------------------------------

        /// The window's size and place over the frame the game gave it, from
        /// the game's own numbers and the player's settings.
        private static void Size()
        {
            var parent = frame.parent as RectTransform;
            // Without a usable parent, or one under 100 units tall, a 1080 screen is assumed.
            float screen = parent != null && parent.rect.height > 100f ? parent.rect.height : 1080f;

            // The game's own numbers, read off it: its place, its width, and
            // the height it takes. Everything moves and resizes from here, so
            // turning the whole set off puts the window back as it was.
            float wasY = frame.localPosition.y + frame.rect.yMax;
            // The stock height runs from the frame's top down to 64 units above the parent's
            // bottom. Example: wasY 400 and parent yMin -540 give 876.
            H0 = parent != null
                ? Mathf.Round(wasY - (parent.rect.yMin + 64f))
                : screen - 200f;
            // On a 1080 screen the height stays between 560 and 1050.
            H0 = Mathf.Clamp(H0, 560f, screen - 30f);
            W0 = Plugin.Wide.Value ? Plugin.WideWidth : Plugin.NarrowWidth;

            // Never more than six tenths of the screen's width.
            if (parent != null)
                W0 = Mathf.Min(W0, Mathf.Round(parent.rect.width * 0.60f));
            top0 = wasY;

            // The range a drag (and, below, /height/) may take it over, between the
            // smallest usable and the screen's width.
            minW = Mathf.Min(Plugin.NarrowWidth, W0);
            maxW = parent != null ? Mathf.Max(minW, Mathf.Round(parent.rect.width - 20f)) : minW * 2f;
            // The smallest height is 85% of the stock, at least 560, but never above the stock.
            // Example: H0 876 gives 745.
            minH = Mathf.Min(H0, Mathf.Max(560f, Mathf.Round(H0 * 0.85f)));
            // How far up and down the window may reach on the screen.
            ceiling = parent != null ? parent.rect.yMax - 44f : wasY + 400f;
            floor   = parent != null ? parent.rect.yMin + 10f : wasY - H0 - 40f;

            // A width or height of 0 or less in the settings means the stock size.
            Fit(Plugin.WindowWidth.Value > 0 ? Plugin.WindowWidth.Value : W0,
                Plugin.WindowHeight.Value > 0 ? Plugin.WindowHeight.Value : H0,
                Plugin.WindowRaise.Value,
                out W, out H, out raise);
            wantH     = H;
            wantRaise = raise;

            // The scale is the smaller of the stock fit and the current fit, measured against 760
            // by 1100, so enlarging the window never enlarges the interface. Example: W0 640 and
            // H0 876 give 0.842 and 0.796, so K is 0.796 however wide a drag makes it.
            K  = Mathf.Min(Mathf.Min(H0 / 1100f, W0 / 760f),
                           Mathf.Min(H / 1100f, W / 760f));
            // The text size is a percentage, held between 50 and 200 and read as 0.5 to 2.
            Tx = Mathf.Clamp(Plugin.TextSize.Value, 50, 200) / 100f;

            // With the strip open, the window's top comes down to clear it,
            // if what is left stays usable.
            if (stripOpen && parent != null && StripBottom(parent, out float stripBottom))
            {
                // The frame's bottom as it stands, whether a drag put it there
                // or /raise/ did if the settings have it in hand.
                float bottomNow = top0 + raise - H;

                float need = Mathf.Round(stripBottom - FoldHeight - 6f);
                // This only happens when the top must come lower than it is and at least 300 units
                // of height remain; otherwise the window overlaps the strip.
                if (need < top0 + raise && need - bottomNow >= 300f)
                {
                    // The top comes down; the bottom stays where it was.
                    H     = need - bottomNow;
                    // The raise stays measured from top0, as elsewhere.
                    raise = need - top0;
                }
            }

            // Under /size/ and /raise/ both; /raise/ alone at stock size is the old sum.
            drop = H - H0 - raise;

            // Sliced sprites scale with the stock width. Example: W0 640 gives about 1.59.
            Skin.Multiplier = 1018f / W0;

            // Resize, then move it back so its top right corner stays where
            // it was.
            var wasGeo = (Vector2)frame.localPosition + frame.rect.max;
            // Only the width changes here; the extra height comes from root's offsets, which take
            // raise and drop.
            frame.sizeDelta = new Vector2(W, H0);
            var gotGeo = (Vector2)frame.localPosition + frame.rect.max;
            // This keeps the top right corner where it was.
            frame.anchoredPosition += wasGeo - gotGeo;

            Strip();

            var darken = frame.Find("Darken") as RectTransform;
            if (darken != null)
            {
                darken.anchorMin = Vector2.zero;
                darken.anchorMax = Vector2.one;
                // The shade reaches 50 units past every edge, and past the raise above and the
                // drop below.
                darken.offsetMin = new Vector2(-50f, -50f - drop);
                darken.offsetMax = new Vector2(50f, 50f + raise);
            }
        }

        /// The width and height the window can hold, and the raise that goes with
        /// them, each clamped to what the screen has room for.
        private static void Fit(float w, float h, float r,
                                out float fw, out float fh, out float fr)
        {
            fw = Mathf.Clamp(Mathf.Round(w), minW, maxW);
            // The height never goes below minH, even on a screen with less room.
            fh = Mathf.Clamp(Mathf.Round(h), minH, Mathf.Max(minH, ceiling - floor));

            // When the window is taller than ceiling minus floor, both bounds equal floor + fh, so
            // its bottom sits on the floor and its top may pass the ceiling. Example: top0 400, r
            // 0, fh 900, floor -530 and ceiling 496 give clamp(400, 370, 496), so fr is 0.
            float lowest = Mathf.Max(ceiling, floor + fh);
            fr = Mathf.Clamp(Mathf.Round(top0 + r), floor + fh, lowest) - top0;
        }

        /// Moves the frame back onto the screen where its top or bottom is
        /// off it.
        private static void OnScreen()
        {
            var parent = frame.parent as RectTransform;
            if (parent == null) return;

            // The top is corrected first and the bottom second, so on a frame taller than the
            // screen the bottom ends up on screen.
            float top = frame.localPosition.y + frame.rect.yMax;
            float topMost = parent.rect.yMax - S(10f);
            if (top > topMost) frame.anchoredPosition += new Vector2(0, topMost - top);

            float bottom = frame.localPosition.y + frame.rect.yMin;
            float botMost = parent.rect.yMin + S(10f);
            if (bottom < botMost) frame.anchoredPosition += new Vector2(0, botMost - bottom);
        }


        // Keeps the frame on screen, then fits the game's side strip to the
        // window's width and skins its backing.
        private static void Strip()
        {
            OnScreen();

            var strip = inv.m_infoPanel as RectTransform;
            // The strip is resized and reskinned only with the centre-strip setting on.
            if (strip == null || !Plugin.CentreStrip.Value) return;

            // The strip's backing, its selection frame and its shade take the
            // window's width, about their own centres, corrected for their
            // own scale against the frame's.
            foreach (string child in new[] { "Bkg", "selected_frame", "Darken" })
            {
                var line = strip.Find(child) as RectTransform;
                if (line == null) continue;

                // The backing takes exactly W, the selection frame S(6) more, and the shade 100
                // more, 50 a side.
                float growX = child == "Bkg" ? 0f
                            : child == "selected_frame" ? S(6f) : 100f;
                // This turns frame units into the part's own, and falls back to 1 when its scale
                // is near zero.
                float fix = Mathf.Abs(line.lossyScale.x) > 1e-4f
                    ? frame.lossyScale.x / line.lossyScale.x : 1f;
                // The centre is taken before the resize, and the part is moved back onto it
                // afterwards.
                float cx = line.localPosition.x + line.rect.center.x;

                line.sizeDelta += new Vector2((W + growX) * fix - line.rect.width, 0);
                line.anchoredPosition += new Vector2(
                    cx - (line.localPosition.x + line.rect.center.x), 0);
            }

            AlignStrip();

            var back = strip.Find("Bkg") as RectTransform;
            if (!Skin.GameLook && back != null)
            {
                var vanilla = back.GetComponent<Image>();
                if (vanilla != null && Skin.Get("panel_outer") != null)
                {
                    vanilla.sprite = Skin.Get("panel_outer");
                    vanilla.type = Image.Type.Sliced;
                    // The material is cleared so the new sprite draws with the plain default.
                    vanilla.material = null;
                    vanilla.color = Color.white;
                    vanilla.pixelsPerUnitMultiplier = Skin.Multiplier;

                    // The added wood is the guard, so the reskin is built only once.
                    if (back.Find("CraftMenu wood") == null && Skin.Wood != null)
                    {
                        var wood = Rect(back, "CraftMenu wood");
                        Stretch(wood, 6f, 6f, 6f, 6f);
                        // First sibling, so the wood draws behind the new edge.
                        wood.SetAsFirstSibling();

                        var woodImage = wood.gameObject.AddComponent<Image>();
                        woodImage.sprite = Skin.Wood;
                        woodImage.type = Image.Type.Tiled;
                        woodImage.pixelsPerUnitMultiplier = Skin.Multiplier;
                        woodImage.raycastTarget = false;

                        // The outer edge and corners, over the wood.
                        var edge = Rect(back, "CraftMenu frame").gameObject.AddComponent<Image>();
                        Stretch(edge.rectTransform, 0f, 0f, 0f, 0f);
                        edge.sprite = vanilla.sprite;
                        edge.type = Image.Type.Sliced;
                        edge.pixelsPerUnitMultiplier = Skin.Multiplier;
                        edge.raycastTarget = false;

                        // The stock image is replaced by the wood and edge pair, though its sprite
                        // is still set above.
                        vanilla.enabled = false;
                    }
                }
            }
        }

        /// Moves the interface across to sit over the strip's centre, and
        /// leans the strip's parts the rest of the way.
        private static void AlignStrip()
        {
            if (root == null || frame == null) return;

            var strip = inv != null ? inv.m_infoPanel as RectTransform : null;
            float shift = 0f;
            if (Centred(strip))
            {
                float middle = Middle(frame.rect.width, out float wanted);
                shift = middle - frame.rect.center.x;
                // When the screen edge pushes the interface away from the strip's centre, the
                // strip's parts lean by the same remainder so they stay under it.
                Lean(strip, shift - Mathf.Round(wanted));
            }
            else if (strip != null)
            {
                // With centring off or the strip hidden, any earlier lean is taken back.
                Lean(strip, 0f);
            }

            // The offsets are rewritten only when the shift changes.
            if (shift == shownShift) return;

            shownShift = shift;
            // The interface spans raise above the frame's top and drop below its bottom, shifted
            // across by shift.
            root.offsetMin = new Vector2(shift, -drop);
            root.offsetMax = new Vector2(shift, raise);

            var darken = frame.Find("Darken") as RectTransform;
            if (darken != null)
            {
                darken.offsetMin = new Vector2(shift - 50f, -50f - drop);
                darken.offsetMax = new Vector2(shift + 50f, 50f + raise);
            }
        }

        private static bool Centred(RectTransform strip)
        {
            return strip != null && strip.gameObject.activeInHierarchy && Plugin.CentreStrip.Value;
        }

        /// Where the interface's centre goes: over the strip's backing when the
        /// strip is centred, kept inside the screen. @wanted is how far the
        /// strip's centre lies from the frame's own.
        private static float Middle(float width, out float wanted)
        {
            float middle = (0.5f - frame.pivot.x) * width;
            wanted = 0f;

            var strip = inv != null ? inv.m_infoPanel as RectTransform : null;
            if (!Centred(strip)) return middle;

            // Without a backing named Bkg, the strip's own rect is measured.
            var back = strip.Find("Bkg") as RectTransform ?? strip;
            // The strip's current lean is taken off, so the centre is measured where the strip
            // would sit unleaned and earlier leans don't feed back into it.
            float centre = frame.InverseTransformPoint(back.TransformPoint(back.rect.center)).x - stripLean;
            wanted = centre - middle;

            // Pushed back in where either side would leave the screen.
            var canvas = frame.GetComponentInParent<Canvas>();
            var screen = canvas != null ? canvas.rootCanvas.transform as RectTransform : null;
            if (screen != null)
            {
                float left  = frame.InverseTransformPoint(screen.TransformPoint(new Vector3(screen.rect.xMin, 0f))).x;
                float right = frame.InverseTransformPoint(screen.TransformPoint(new Vector3(screen.rect.xMax, 0f))).x;
                float from = centre - width / 2f;
                float to   = centre + width / 2f;
                // Only one side is corrected; when the window is wider than the screen, the left
                // edge wins.
                if (from < left) centre += left - from;
                else if (to > right) centre -= to - right;
            }

            // The offset from the frame's centre is rounded to whole units.
            return middle + Mathf.Round(centre - middle);
        }

        private static void Lean(RectTransform strip, float lean)
        {
            // Changes under half a unit are ignored.
            if (Mathf.Abs(lean - stripLean) < 0.5f) return;
            float fix = Mathf.Abs(strip.lossyScale.x) > 1e-4f
                ? frame.lossyScale.x / strip.lossyScale.x : 1f;
            foreach (Transform child in strip)
                if (child is RectTransform rt)
                    rt.anchoredPosition += new Vector2((lean - stripLean) * fix, 0);
            stripLean = lean;
        }

        /// The flat sprite behind the game's recipe description.
        internal static Sprite FlatSprite()
            => inv != null ? inv.m_recipeDecription.transform.parent
                .GetComponent<Image>()?.sprite : null;

        private static RectTransform Rect(Transform parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return (RectTransform)go.transform;
        }

        /// A dark backing behind a panel, @inset inside its edges, at @alpha.
        private static RectTransform Ink(RectTransform panel, float inset, float alpha)
        {
            var ink = Rect(panel.parent, panel.name + " ink");
            // Taking the panel's index puts the backing just before it, so it draws behind.
            ink.SetSiblingIndex(panel.GetSiblingIndex());

            var image = ink.gameObject.AddComponent<Image>();
            image.sprite = FlatSprite();
            image.type = Image.Type.Sliced;
            image.color = new Color(0.03f, 0.02f, 0.015f, alpha);
            image.raycastTarget = false;

            // Under the game look the backing is built but not drawn.
            image.enabled = !Skin.GameLook;

            FollowInk(ink, panel, inset);
            return ink;
        }

        private static void FollowInk(RectTransform ink, RectTransform panel, float inset)
        {
            ink.anchorMin = panel.anchorMin;
            ink.anchorMax = panel.anchorMax;
            ink.pivot = panel.pivot;
            // This keeps the inset even on every side whatever the pivot. Example: pivot (0, 1)
            // and inset 4 move it (+4, -4) and shrink it 8 each way.
            ink.anchoredPosition = panel.anchoredPosition
                    + new Vector2((0.5f - panel.pivot.x) * 2 * inset,
                                  (0.5f - panel.pivot.y) * 2 * inset);
            ink.sizeDelta = panel.sizeDelta - new Vector2(2 * inset, 2 * inset);
        }
        private static void Stretch(RectTransform rt, float l, float b, float r, float t)
        {
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            // The offsets are left, bottom, right and top, each measured inward.
            rt.offsetMin = new Vector2(l, b); rt.offsetMax = new Vector2(-r, -t);
        }

        private static void Band(RectTransform rt, float from, float height, float l = 0f, float r = 0f)
        {
            rt.anchorMin = new Vector2(0f, 1f); rt.anchorMax = new Vector2(1f, 1f);
            rt.pivot = new Vector2(0.5f, 1f);
            // The insets are l from the left and r from the right. Example: l 10 and r 4 give a
            // width 14 short and an x of +3.
            rt.anchoredPosition = new Vector2((l - r) * 0.5f, -from);
            rt.sizeDelta = new Vector2(-(l + r), height);
        }

        private static void At(RectTransform rt, Vector2 anchor, Vector2 pivot,
                               float x, float y, float w, float h)
        {
            rt.anchorMin = rt.anchorMax = anchor; rt.pivot = pivot;
            rt.anchoredPosition = new Vector2(x, y); rt.sizeDelta = new Vector2(w, h);
        }

        private static TMP_Text Label(Transform parent, string name, FontKind kind, float size,
                              TextAlignmentOptions align, Color color,
                              bool bold = false, bool scaled = false)
        {
            var go = new GameObject(name, typeof(RectTransform));
            // Inactive while its font is set.
            go.SetActive(false);
            go.transform.SetParent(parent, false);

            var text = go.AddComponent<TextMeshProUGUI>();
            switch (kind)
            {
                case FontKind.Serif: text.font = serif; text.fontSharedMaterial = serifMat; break;
                case FontKind.Norse: text.font = norse; text.fontSharedMaterial = norseMat; break;
                default:             text.font = sans;  text.fontSharedMaterial = sansMat;  break;
            }

            go.SetActive(true);
            text.fontSize = scaled ? FT(size) : F(size);
            text.alignment = align;
            text.color = color;
            if (bold) text.fontStyle = FontStyles.Bold;
            text.raycastTarget = false;
            // One line, cut short with an ellipsis, reading the colour and
            // style tags the game's own descriptions carry.
            text.textWrappingMode = TextWrappingModes.NoWrap;
            text.overflowMode = TextOverflowModes.Ellipsis;
            text.richText = true;
            return text;
        }

        /// A label in two languages, whose text follows the config.
        private static TMP_Text Say(TMP_Text text, string ru, string en)
        {
            text.text = Plugin.T(ru, en);
            // It is kept so that SayAgain can rewrite it when the language changes.
            said.Add((text, ru, en));
            return text;
        }

        /// Every string the window has written, in the language it reads now.
        private static void SayAgain()
        {
            // The null start means the first call always writes.
            if (saidRussian == Plugin.Russian) return;
            saidRussian = Plugin.Russian;

            // Labels and buttons destroyed since are skipped.
            foreach (var (text, ru, en) in said)
                if (text != null) text.text = Plugin.T(ru, en);

            foreach (var (button, ru, en) in tips)
                if (button != null) Tooltip(button, Plugin.T(ru, en));
        }

        /// A button over the skin's frame sprites, with the game's own sounds.
        private static Button MakeButton(Transform parent, string name, string normal, string hover, string pressed, Color fallback)
        {
            var rt = Rect(parent, name);
            var image = Skin.Panel(rt.gameObject, normal, fallback);

            var button = rt.gameObject.AddComponent<Button>();
            button.targetGraphic = image;
            Skin.Button(button, normal, hover, pressed);

            if (!Skin.Present)
            {
                button.transition = Selectable.Transition.ColorTint;
                var colours = button.colors;
                // Without the skin the buttons tint instead, and values above 1 brighten the image
                // on hover.
                colours.highlightedColor = new Color(1.2f, 1.1f, 0.9f);
                colours.pressedColor = new Color(0.8f, 0.75f, 0.6f);
                button.colors = colours;
            }

            // The game's own click and hover sounds, copied off its craft button.
            var sounds = inv.m_craftButton != null ? inv.m_craftButton.GetComponent<ButtonSfx>() : null;
            if (sounds != null)
            {
                var own = rt.gameObject.AddComponent<ButtonSfx>();
                own.m_sfxPrefab = sounds.m_sfxPrefab;
                own.m_sfxPrefabVibrationOnly = sounds.m_sfxPrefabVibrationOnly;
                own.m_selectSfxPrefab = sounds.m_selectSfxPrefab;
                own.m_selectSfxPrefabVibrationOnly = sounds.m_selectSfxPrefabVibrationOnly;
            }

            return button;
        }

        /// A square button with an icon, over the skin's utility frames.
        private static Button Utility(Transform parent, string name, string icon, float size, float iconSize)
        {
            var button = MakeButton(parent, name, "utility_normal", "utility_selected",
                                    "utility_selected", new Color(0, 0, 0, 0.5f));
            var rt = (RectTransform) button.transform;
            rt.sizeDelta = new Vector2(size, size);

            var glyph = Rect(rt, "icon");
            At(glyph, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), 0, 0, iconSize, iconSize);
            Skin.Icon(glyph.gameObject, icon);

            return button;
        }

        /// Swaps a button between its lit and unlit frames. Falls back to the
        /// plain fill when the skin lacks the frames.
        private static void Lit(Button b, bool on, string normal = "utility_normal", string lit = "utility_selected")
        {
            if (b == null || b.image == null) return;

            var sprite = Skin.Get(on ? lit : normal);
            if (sprite != null)
            {
                b.image.sprite = sprite;
                Skin.Tint(b.image, on ? lit : normal);
                var state = b.spriteState;
                // Selected, disabled and highlighted all take the same sprite, so the lit or unlit
                // frame holds whatever state the button is in.
                state.selectedSprite = state.disabledSprite = state.highlightedSprite = sprite;
                b.spriteState = state;
            }
            else
            {
                // Without the sprites, lit is an orange fill and unlit is a half-clear black one.
                b.image.color = on ? new Color(1, 0.62f, 0.2f, 0.8f) : new Color(0, 0, 0, 0.5f);
            }

            Glow(b, on);
        }
    }
}
