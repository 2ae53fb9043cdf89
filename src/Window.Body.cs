/*
 * Builds and positions the body of the craft window: the scrolling category row, the toolbar, the
 * recipe grid with its strip of count, columns and text-size controls, and the card beside the
 * grid. It also decides which of these parts the current tab shows. The build methods take y by
 * reference and advance it by each band's height plus Gap, so the bands stack from the top down.
 * ShowPages swaps our toolbar and body for VNEI's area and bar on the VNEI tab, and VneiChoices
 * reapplies that when the VNEI options change. Layout recomputes widths, columns and cell sizes
 * from W and cardWidth and then calls Fill; the controls only write Plugin settings or Recipes
 * state and call Refill or RefreshCategories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CraftMenu
{
    static partial class Window
    {
        /// <summary>
        /// Dismantle shows only while its setting is on, VNEI only while Vnei.Attached holds, and
        /// every other tab always shows.
        /// </summary>
        static bool TabShown(Recipes.Tab tab) =>
            tab == Recipes.Tab.Dismantle ? Plugin.DismantleTab.Value
            : tab != Recipes.Tab.Vnei || Vnei.Attached;

        /// <summary>
        /// True only when VNEI reports Ordered and the VneiCategories setting is on; in that case
        /// our category row stays above VNEI's catalogue.
        /// </summary>
        static bool VneiOurs => Vnei.Ordered && Plugin.VneiCategories.Value;

        /// <summary>The body shows what its tab holds, and only that: VNEI's catalogue and bar
        /// while VNEI is there, our categories on top while the user lets us do that too.</summary>
        static void ShowPages()
        {
            // Calls SetActive only when the state actually changes, and skips parts that are null,
            // so it also works before every part has been built.
            void On(RectTransform part, bool on)
            {
                if (part != null && part.gameObject.activeSelf != on) part.gameObject.SetActive(on);
            }
            bool vnei = Recipes.Current == Recipes.Tab.Vnei;
            bool ours = vnei && VneiOurs;
            // The category row shows on every other tab, and on the VNEI tab only when VneiOurs
            // allows it.
            On(categoryBand, !vnei || ours);
            On(categoryInk, !vnei || ours);
            // The toolbar, its ink and the grid body are ours alone, so they hide on the VNEI tab,
            // while VNEI's area and bar show only there.
            On(toolbar, !vnei);
            On(toolbarInk, !vnei);
            On(body, !vnei);
            On(vneiArea, vnei);
            On(vneiBar, vnei);
            // Other tabs need no VNEI placement, and without an area there is nothing to place.
            if (!vnei || vneiArea == null) return;
            // The catalogue starts below whatever of our own categories there is above it.
            float top = tabsBottom;
            // For example, with tabsBottom 60, a row height of 70 and a Gap of 8, the catalogue
            // starts at 138 instead of 60.
            if (ours) top += categoryRowHeight + Gap;
            if (vneiBar != null)
            {
                // The bar takes a fixed S(40) band at the current top, inset by Pad at both sides,
                // and top then moves past it plus Gap.
                float h = S(40f);
                Band(vneiBar, top, h, Pad, Pad);
                top += h + Gap;
                // The mark is drawn only when it has a sprite and the user lets our categories
                // lead.
                if (vneiOursMark != null) vneiOursMark.enabled = vneiOursMark.sprite != null && Plugin.VneiCategories.Value;
                vneiSortLabel.text = Sorting.Name(Plugin.VneiSort.Value);
            }
            // The area fills whatever is left, with top passed as the inset from above so it
            // starts under the bar; it is sized before Vnei.Adopt receives it.
            Stretch(vneiArea, Pad, Pad, Pad, top);
            Vnei.Adopt(vneiArea);
        }

        /// <summary>Our own categories are back - or they stepped aside: switching VNEI's grouping
        /// off puts the recipes back on VNEI's tab too, built by its page we had adopted.</summary>
        internal static void VneiChoices()
        {
            // Does nothing until the window is built, and only acts while the VNEI tab is current.
            if (!Ready || Recipes.Current != Recipes.Tab.Vnei) return;
            ShowPages();
            RefreshCategories();
            // VNEI filters its page by our category only when VneiOurs is true, and it sorts by
            // its own VneiSort setting.
            Vnei.Refilter(VneiOurs, Recipes.Category, Plugin.VneiSort.Value);
        }

        static void LeaveHiddenTab()
        {
            // A tab that is still allowed stays current, and only the tab buttons are refreshed.
            if (TabShown(Recipes.Current)) RefreshTabs();
            else
            {
                // A hidden tab falls back to Craft when its button can be used, otherwise to
                // Upgrade.
                SetTab(tabs[0].interactable ? Recipes.Tab.Craft : Recipes.Tab.Upgrade);
            }
        }

        /// <summary>
        /// Builds a horizontally scrolling row with one button per entry of Categories.List at y,
        /// then advances y by the row height plus Gap.
        /// </summary>
        static void BuildCategories(ref float y)
        {
            RectTransform band = Rect(root, "categories");
            categoryBand = band;
            Band(band, y, categoryRowHeight, Pad, Pad);
            Skin.Panel(band.gameObject, "toolbar", new Color(0, 0, 0, 0.30f));
            categoryInk = Ink(band, 4f, 0.70f);
            RectTransform viewport = Rect(band, "viewport"); // shorter than the row: the scrollbar fits under the text
            Stretch(viewport, S(8), S(12), S(8), S(6));
            // Clips the chips that have scrolled outside the viewport.
            viewport.gameObject.AddComponent<RectMask2D>();
            RectTransform content = Rect(viewport, "content");
            // Anchored to the left edge at full height with a left pivot, so the content grows to
            // the right as the fitter widens it.
            content.anchorMin = new Vector2(0, 0);
            content.anchorMax = new Vector2(0, 1);
            content.pivot = new Vector2(0, 0.5f);
            content.anchoredPosition = Vector2.zero;
            content.sizeDelta = new Vector2(100, 0); // grows to however many chips there are
            var row = content.gameObject.AddComponent<HorizontalLayoutGroup>();
            row.spacing = S(5);
            row.childControlWidth = true;
            row.childControlHeight = true;
            row.childForceExpandWidth = false;
            row.childForceExpandHeight = true;
            // The width becomes the row's preferred width, which is the sum of the fixed button
            // widths and the spacing between them.
            content.gameObject.AddComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            categoryScroll = band.gameObject.AddComponent<ScrollRect>();
            categoryScroll.content = content;
            categoryScroll.viewport = viewport;
            categoryScroll.horizontal = true;
            categoryScroll.vertical = false;
            // Zero turns off ScrollRect's own wheel handling; Wheel.On below supplies the steps
            // instead.
            categoryScroll.scrollSensitivity = 0f;
            categoryScroll.movementType = ScrollRect.MovementType.Clamped;
            Scrollbar bar = MakeScrollbar(band, false);
            RectTransform barRect = bar.transform as RectTransform;
            // The bar sits S(4) above the bottom, S(14) in from each side, and is at least 3 units
            // thick even at small scales.
            barRect.offsetMin = new Vector2(S(14), S(4));
            barRect.offsetMax = new Vector2(-S(14), S(4) + Mathf.Max(3f, S(4)));
            categoryScroll.horizontalScrollbar = bar;
            // AutoHide hides the bar whenever all chips fit in the viewport.
            categoryScroll.horizontalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;

            // A row holds CategoriesInRow buttons - those that don't fit scroll away from the left.
            float buttonW = Mathf.Floor((Mathf.Min(W, W0) - 2f * Pad - 2f * S(8) - (Plugin.CategoriesInRow.Value - 1) * S(5)) / Plugin.CategoriesInRow.Value);
            foreach (Categories.Category c in Categories.List)
                Fit(CategoryButton(content, c).gameObject, buttonW, -1);
            Wheel.On(categoryScroll, () => 2f * (buttonW + S(5))); // two buttons on a click of the wheel
            y += categoryRowHeight + Gap;
        }

        static Button CategoryButton(Transform row, Categories.Category c)
        {
            // Uses the category_selected sprite when the skin has one, and otherwise falls back to
            // utility_selected.
            Button b = MakeButton(row, "category " + c.Key,
                Skin.Get("category_selected") != null ? "category_selected" : "utility_selected",
                null, null, new Color(0, 0, 0, 0.5f));
            if (Skin.Present)
            {
                // ColorTint multiplies the button graphic's colour, so at alpha 0 the sprite is
                // invisible at rest and appears at 45% on hover and 80% while pressed.
                b.transition = Selectable.Transition.ColorTint;
                ColorBlock colours = b.colors;
                colours.normalColor = new Color(1, 1, 1, 0);
                colours.highlightedColor = new Color(1, 1, 1, 0.45f);
                colours.pressedColor = new Color(1, 1, 1, 0.8f);
                colours.selectedColor = new Color(1, 1, 1, 0);
                colours.disabledColor = new Color(1, 1, 1, 0);
                b.colors = colours;
            }

            RectTransform icon = Rect(b.transform, "icon");
            // A 38-unit square icon, centred at the top of the button and 8 units down from its
            // edge.
            At(icon, new Vector2(0.5f, 1), new Vector2(0.5f, 1), 0, -S(8), S(38), S(38));
            Skin.Icon(icon.gameObject, c.Sprite);

            TMPro.TMP_Text text = Label(b.transform, "text", FontKind.Serif, 12, TMPro.TextAlignmentOptions.Bottom, Text, false, true);
            text.enableAutoSizing = true;
            text.fontSizeMin = FT(9);
            text.fontSizeMax = FT(12);
            // The top inset of 8 + 38 keeps the label below the icon.
            Stretch((RectTransform)text.transform, S(2), S(7), S(2), S(8 + 38));
            Say(text, c.Ru, c.En);
            // The key is copied into a local so each listener captures its own category.
            string key = c.Key;
            b.onClick.AddListener(() =>
            {
                // Selecting a category scrolls the grid back to the top and refills it.
                Recipes.Category = key;
                scrollToTop = true;
                Refill();
                RefreshCategories(); // the selection isn't announced: every button looks again
                // On the VNEI tab, VNEI's page must be refiltered by the new category as well.
                if (Recipes.Current == Recipes.Tab.Vnei) VneiChoices();
            });
            categoryButtons.Add((b, key));
            return b;
        }

        /// <summary>
        /// Builds one toolbar row at y from left to right: search, grid/list switches, the
        /// available checkbox and its label, a flexible gap, the sort dropdown and the favourites
        /// switch. It then advances y by its height plus Gap.
        /// </summary>
        static void BuildToolbar(ref float y)
        {
            float height = S(46);
            float mid = height - S(6); // the height of the input boxes, the buttons fit them

            toolbar = Rect(root, "toolbar");
            Band(toolbar, y, height, Pad, Pad);
            toolbarInk = Ink(toolbar, 0f, 0.55f);
            // Children are sized by their LayoutElements, set through Fit; nothing is stretched to
            // fill the row.
            var row = toolbar.gameObject.AddComponent<HorizontalLayoutGroup>();
            row.spacing = 8;
            row.childAlignment = TextAnchor.MiddleLeft;
            row.childControlWidth = true;
            row.childControlHeight = true;
            row.childForceExpandWidth = false;
            row.childForceExpandHeight = false;

            search = Field(toolbar, "search", "Поиск рецептов…", "Search recipes…");
            // Setting the text without notifying keeps the saved search from firing Refill while
            // the window is still being built.
            search.SetTextWithoutNotify(Recipes.Search);
            // The field takes 27% of the window width.
            Fit(search.gameObject, W * 0.27f, mid);
            RectTransform glass = Rect(search.transform, "glass");
            At(glass, new Vector2(0, 0.5f), new Vector2(0, 0.5f), S(10), 0, S(22), S(22));
            Skin.Icon(glass.gameObject, "search");
            RectTransform textArea = search.transform.Find("Text Area") as RectTransform;
            // Moves the start of the typed text past the glass icon; Find gives null when no child
            // of that name exists, so the offset is then left alone.
            if (textArea != null) textArea.offsetMin = new Vector2(S(38), textArea.offsetMin.y);
            search.onValueChanged.AddListener(s =>
            {
                // A null value is stored as an empty string.
                Recipes.Search = s ?? "";
                scrollToTop = true;
                Refill();
            });

            viewGrid = Utility(toolbar, "grid", "view_grid", mid, S(22));
            Fit(viewGrid.gameObject, mid, mid);
            // These switches only write the ListView setting.
            viewGrid.onClick.AddListener(() => Plugin.ListView.Value = false);
            Tooltip(viewGrid, "Сеткой", "Grid");
            viewList = Utility(toolbar, "list", "view_list", mid, S(22));
            Fit(viewList.gameObject, mid, mid);
            viewList.onClick.AddListener(() => Plugin.ListView.Value = true);
            Tooltip(viewList, "Списком", "List");

            available = MakeButton(toolbar, "available", "checkbox_empty", null, null, new Color(0, 0, 0, 0.5f));
            // Without the game look, the checkbox sprite is drawn whole, keeping its aspect ratio
            // instead of being sliced.
            if (!Skin.GameLook) { available.image.type = Image.Type.Simple; available.image.preserveAspect = true; }
            Fit(available.gameObject, S(30), S(30));
            RectTransform mark = Rect(available.transform, "mark");
            Stretch(mark, 4, 4, 4, 4);
            // The check graphic is kept in availableMark so it can be updated later.
            availableMark = Skin.Icon(mark.gameObject, "check");
            available.onClick.AddListener(Recipes.ToggleOnlyAvailable);

            TMPro.TMP_Text onLabel = Label(toolbar, "available label", FontKind.Serif, 14, TMPro.TextAlignmentOptions.MidlineLeft, Text);
            Say(onLabel, "Только доступные", "Only available");
            Fit(onLabel.gameObject, -1, mid);
            onLabel.raycastTarget = true;
            // The label is made clickable with its own Button, so clicking the text toggles the
            // filter just like the box.
            onLabel.gameObject.AddComponent<Button>().onClick.AddListener(Recipes.ToggleOnlyAvailable);

            RectTransform gap = Rect(toolbar, "gap");
            var gapSize = gap.gameObject.AddComponent<LayoutElement>();
            // A flexible width of 1 takes up all spare width, pushing the sort and favourites
            // buttons to the right end.
            gapSize.flexibleWidth = 1;
            gapSize.preferredHeight = mid;

            sortButton = MakeButton(toolbar, "sort", "dropdown", null, null, new Color(0, 0, 0, 0.5f));
            Fit(sortButton.gameObject, W * 0.21f, mid);
            sortLabel = Label(sortButton.transform, "text", FontKind.Serif, 15, TMPro.TextAlignmentOptions.MidlineLeft, Text);
            Stretch((RectTransform)sortLabel.transform, S(12), 0, S(30), 0);
            RectTransform arrow = Rect(sortButton.transform, "arrow");
            At(arrow, new Vector2(1, 0.5f), new Vector2(1, 0.5f), -S(10), 0, S(18), S(12));
            Skin.Icon(arrow.gameObject, "down");
            sortButton.onClick.AddListener(ToggleSortPopup);

            favourites = Utility(toolbar, "favourites", "favorite", mid, S(24));
            Fit(favourites.gameObject, mid, mid);
            favourites.onClick.AddListener(() => Plugin.FavouritesOnly.Value = !Plugin.FavouritesOnly.Value);
            Tooltip(favourites, "Только избранное", "Favourites only");

            y += height + Gap;
        }

        /// <summary>
        /// A negative width or height leaves that axis untouched. Setting both the preferred and
        /// the minimum size keeps layout groups from shrinking the element, and an existing
        /// LayoutElement is reused rather than added a second time.
        /// </summary>
        static void Fit(GameObject go, float width, float height)
        {
            var e = go.GetComponent<LayoutElement>();
            if (e == null) e = go.AddComponent<LayoutElement>();
            if (width >= 0) { e.preferredWidth = width; e.minWidth = width; }
            if (height >= 0) { e.preferredHeight = height; e.minHeight = height; }
        }

        static void ToggleSortPopup()
        {
            // A second call closes the popup; choosing a mode also closes it, because each option
            // calls this method again.
            if (sortPopup != null) { UnityEngine.Object.Destroy(sortPopup.gameObject); sortPopup = null; return; }
            RectTransform anchor = (RectTransform)sortButton.transform;
            sortPopup = Rect(root, "sort popup");
            Skin.Panel(sortPopup.gameObject, "tooltip", new Color(0.05f, 0.04f, 0.03f, 0.95f));
            var col = sortPopup.gameObject.AddComponent<VerticalLayoutGroup>();
            col.spacing = 3;
            col.padding = new RectOffset((int)S(10), (int)S(10), (int)S(10), (int)S(10));
            col.childControlWidth = true;
            col.childControlHeight = true;
            col.childForceExpandWidth = true;
            col.childForceExpandHeight = false;
            for (int i = 0; i < Sorting.Names.Length; i++)
            {
                // The loop index is copied into a local so each listener captures its own mode.
                int mode = i;
                Button b = MakeButton(sortPopup, "sort " + i, "button_normal", "button_selected", "button_pressed", new Color(0, 0, 0, 0.5f));
                Fit(b.gameObject, -1, S(34));
                // The current sort mode is written in Gold and the others in the normal text
                // colour.
                TMPro.TMP_Text text = Label(b.transform, "text", FontKind.Serif, 15, TMPro.TextAlignmentOptions.Center, mode == Plugin.Sort.Value ? Gold : Text);
                Stretch((RectTransform)text.transform, 6, 0, 6, 0);
                text.text = Sorting.Name(mode);
                b.onClick.AddListener(() => { Plugin.Sort.Value = mode; ToggleSortPopup(); });
            }
            Vector3[] corners = new Vector3[4];
            anchor.GetWorldCorners(corners);
            // GetWorldCorners lists the bottom-left corner first and the bottom-right corner
            // fourth; both are turned into root's local space.
            Vector2 bl = root.InverseTransformPoint(corners[0]);
            Vector2 br = root.InverseTransformPoint(corners[3]);
            // Subtracting root's rect minimum turns the local point into an offset from root's
            // bottom-left, placing the popup 2 units below the button and at least S(220) or the
            // button's width wide. The height of 20 is replaced by the fitter below.
            At(sortPopup, new Vector2(0, 0), new Vector2(0, 1), bl.x - root.rect.xMin, bl.y - root.rect.yMin - 2, Mathf.Max(S(220), br.x - bl.x), 20);
            sortPopup.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            // Making it the last child draws it above everything else under root.
            sortPopup.SetAsLastSibling();
        }

        /// <summary>The width the card has when it has never been dragged.</summary>
        static float DefaultCard() => Mathf.Round(Mathf.Clamp(W * 0.40f, S(280), S(400)));
        /// <summary>
        /// Never above S(260), so a drag can always make the card narrower than its default width.
        /// </summary>
        static float CardMin => Mathf.Min(DefaultCard(), S(260));
        /// <summary>
        /// Leaves the list at least S(380) plus Gap and both pads, but never drops below CardMin,
        /// so the Clamp in CardFit always has a valid range. Example with S as identity, W 1200,
        /// Pad 20 and Gap 8: max(260, 1200 − 40 − 8 − 380) = 772.
        /// </summary>
        static float CardMax => Mathf.Max(CardMin, W - 2f * Pad - Gap - S(380));
        /// <summary>The width a drag asks for, held inside the card's limits.</summary>
        static float CardFit(float w) => Mathf.Clamp(Mathf.Round(w), CardMin, CardMax);

        /// <summary>Moves the text size by the given number of steps along the available sizes.</summary>
        static void TextStep(int by)
        {
            int[] sizes = Plugin.TextSizes;
            // A saved size missing from the list falls back to the position of 100. Example with
            // sizes {80, 90, 100, 110}: a saved 95 has no index, so it counts from 100, and a step
            // of −1 gives 90.
            int at = Array.IndexOf(sizes, Plugin.TextSize.Value);
            if (at < 0) at = Array.IndexOf(sizes, 100);
            // The result is clamped to the ends of the list; if 100 is missing too, the index
            // starts at −1 and a step of +1 lands on the first size.
            int to = Mathf.Clamp(at + by, 0, sizes.Length - 1);
            // Writes only when the size actually changes.
            if (sizes[to] != Plugin.TextSize.Value) Plugin.TextSize.Value = sizes[to];
        }

        /// <summary>
        /// Builds the grid area, its scroller and the strip below it, then the card and the
        /// divider, and finishes with Layout to size them all.
        /// </summary>
        static void BuildBody()
        {
            body = Rect(root, "body");

            // The width the dragging left us, held between its own limits.
            cardWidth = CardFit(Plugin.CardWidth.Value > 0 ? Plugin.CardWidth.Value : DefaultCard());
            gridArea = Rect(body, "grid");
            Skin.Panel(gridArea.gameObject, "panel_inset", new Color(0, 0, 0, 0.4f));
            gridInk = Ink(gridArea, 6f, 0.70f);
            gridViewport = Rect(gridArea, "viewport");
            // The extra S(12) on the right leaves room for the vertical scrollbar.
            Stretch(gridViewport, S(10), S(10), S(10) + S(12), S(10));
            gridViewport.gameObject.AddComponent<RectMask2D>();
            // Gives the grid its own nested canvas, with a raycaster so the cells on it still
            // receive clicks.
            gridViewport.gameObject.AddComponent<Canvas>();
            gridViewport.gameObject.AddComponent<GraphicRaycaster>();
            gridContent = Rect(gridViewport, "content");
            gridContent.anchorMin = new Vector2(0, 1);
            gridContent.anchorMax = new Vector2(1, 1);
            gridContent.pivot = new Vector2(0.5f, 1);
            gridContent.anchoredPosition = Vector2.zero;
            gridContent.sizeDelta = new Vector2(0, 100); // grows to however many rows there are
            gridScroll = gridArea.gameObject.AddComponent<ScrollRect>();
            // Every scroll movement calls Visible.
            gridScroll.onValueChanged.AddListener(_ => Visible());
            gridScroll.content = gridContent;
            gridScroll.viewport = gridViewport;
            gridScroll.horizontal = false;
            gridScroll.vertical = true;
            // A zero sensitivity disables ScrollRect's own wheel scrolling.
            gridScroll.scrollSensitivity = 0f; // the wheel steps are our own, below
            gridScroll.movementType = ScrollRect.MovementType.Clamped;
            // One wheel step moves one row in the grid view and three rows in the list view; with
            // cellH 50 and a gap of 6, that is 56 or 168.
            Wheel.On(gridScroll, () => (cellH + cellGap) * (Plugin.ListView.Value ? 3 : 1));
            gridScroll.verticalScrollbar = MakeScrollbar(gridArea, true);
            gridScroll.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;

            // Below the grid: the count, the columns switch, and the text size. The count starts
            // after the two switches, so it keeps its place whatever the switches read.
            pager = Rect(body, "total row");
            total = Label(pager, "total", FontKind.Serif, 14, TMPro.TextAlignmentOptions.MidlineRight, Muted);
            // This first placement is replaced further down, once the switch positions are known.
            Stretch((RectTransform)total.transform, S(10), 0, S(10), 0);
            // The switches are absolute children: the row's own layout would compress them to
            // zero height and clip their glyphs.
            TMPro.TMP_Text colLabel = Label(pager, "columns label", FontKind.Serif, 14, TMPro.TextAlignmentOptions.MidlineLeft, Muted);
            At((RectTransform)colLabel.transform, new Vector2(0, 0.5f), new Vector2(0, 0.5f), S(6), 0, S(90), S(26));
            Say(colLabel, "Столбцы:", "Columns:");
            Button less = Utility(pager, "columns less", "minus", S(26), S(14));
            At((RectTransform)less.transform, new Vector2(0, 0.5f), new Vector2(0, 0.5f), S(98), 0, S(26), S(26));
            // Columns stay between 3 and 8, whichever button is pressed.
            less.onClick.AddListener(() => Plugin.Columns.Value = Mathf.Clamp(Plugin.Columns.Value - 1, 3, 8));
            columnCount = Label(pager, "columns", FontKind.Serif, 15, TMPro.TextAlignmentOptions.Center, Bright, true);
            At((RectTransform)columnCount.transform, new Vector2(0, 0.5f), new Vector2(0, 0.5f), S(126), 0, S(24), S(26));
            Button more = Utility(pager, "columns more", "plus", S(26), S(14));
            At((RectTransform)more.transform, new Vector2(0, 0.5f), new Vector2(0, 0.5f), S(152), 0, S(26), S(26));
            more.onClick.AddListener(() => Plugin.Columns.Value = Mathf.Clamp(Plugin.Columns.Value + 1, 3, 8));
            TMPro.TMP_Text sizeLabel = Label(pager, "text size label", FontKind.Serif, 14, TMPro.TextAlignmentOptions.MidlineLeft, Muted);
            At((RectTransform)sizeLabel.transform, new Vector2(0, 0.5f), new Vector2(0, 0.5f), S(190), 0, S(56), S(26));
            Say(sizeLabel, "Текст:", "Text:");
            Button smaller = Utility(pager, "text smaller", "minus", S(26), S(14));
            At((RectTransform)smaller.transform, new Vector2(0, 0.5f), new Vector2(0, 0.5f), S(246), 0, S(26), S(26));
            smaller.onClick.AddListener(() => TextStep(-1));
            Tooltip(smaller, "Текст мельче", "Smaller text");
            TMPro.TMP_Text sizeValue = Label(pager, "text size", FontKind.Serif, 15, TMPro.TextAlignmentOptions.Center, Bright, true);
            At((RectTransform)sizeValue.transform, new Vector2(0, 0.5f), new Vector2(0, 0.5f), S(274), 0, S(42), S(26));
            sizeValue.enableAutoSizing = true;
            sizeValue.fontSizeMin = F(10);
            sizeValue.fontSizeMax = F(15);
            // Shows the size in effect when the body is built.
            sizeValue.text = Plugin.TextSize.Value + "%";
            Button larger = Utility(pager, "text larger", "plus", S(26), S(14));
            At((RectTransform)larger.transform, new Vector2(0, 0.5f), new Vector2(0, 0.5f), S(318), 0, S(26), S(26));
            larger.onClick.AddListener(() => TextStep(1));
            Tooltip(larger, "Текст крупнее", "Larger text");
            // What is left of the strip.
            Stretch((RectTransform)total.transform, S(352), 0, S(10), 0);
            total.enableAutoSizing = true;
            total.fontSizeMin = F(9);
            total.fontSizeMax = F(14);

            // Layout reads the card, so BuildCard must run before it.
            BuildCard();
            BuildDivider();
            Layout();
        }

        /// <summary>A thin scrollbar along the right or the bottom edge of an area.</summary>
        static Scrollbar MakeScrollbar(RectTransform area, bool vertical)
        {
            RectTransform go = Rect(area, "scrollbar");
            float thick = S(8);
            float edge = S(10);
            if (vertical)
            {
                go.anchorMin = new Vector2(1, 0);
                go.anchorMax = new Vector2(1, 1);
                go.pivot = new Vector2(1, 0.5f);
                go.offsetMin = new Vector2(-edge - thick, edge);
                go.offsetMax = new Vector2(-edge, -edge);
            }
            else
            {
                go.anchorMin = new Vector2(0, 0);
                go.anchorMax = new Vector2(1, 0);
                go.pivot = new Vector2(0.5f, 0);
                go.offsetMin = new Vector2(edge, 2);
                go.offsetMax = new Vector2(-edge, 2 + thick);
            }
            Image track = go.gameObject.AddComponent<Image>();
            track.sprite = FlatSprite();
            track.type = Image.Type.Sliced;
            // The track colour depends on whether the game look is on.
            track.color = Skin.GameLook ? new Color(0.19f, 0.125f, 0.08f) : new Color(0, 0, 0, 0.5f);
            Scrollbar bar = go.gameObject.AddComponent<Scrollbar>();
            RectTransform handle = Rect(go, "handle");
            Stretch(handle, 1, 1, 1, 1);
            Image grip = handle.gameObject.AddComponent<Image>();
            grip.sprite = FlatSprite();
            grip.type = Image.Type.Sliced;
            grip.color = UiLook.Tint("gold", Skin.GameLook ? new Color(0.925f, 0.65f, 0.34f) : new Color(0.85f, 0.6f, 0.25f));
            bar.handleRect = handle;
            bar.targetGraphic = grip;
            bar.direction = vertical ? Scrollbar.Direction.BottomToTop : Scrollbar.Direction.LeftToRight;
            return bar;
        }

        /// <summary>Positions the list area, the card, and the columns for the current size.
        /// Nothing is rebuilt - the frame and the card are reused, only their numbers change.</summary>
        static void Layout()
        {
            // Nothing is positioned before BuildBody has run.
            if (body == null) return;
            float top = bodyTop;
            Stretch(body, Pad, Pad, Pad, top);

            float pagerH = S(30);
            // Example with W 1200, Pad 20, a card of 400 and Gap 8: the list is 760 wide.
            float listWidth = W - 2f * Pad - cardWidth - Gap; // the list gets what the card leaves of the body
            gridArea.anchorMin = new Vector2(0, 0);
            gridArea.anchorMax = new Vector2(0, 1);
            gridArea.pivot = new Vector2(0, 1);
            gridArea.anchoredPosition = Vector2.zero;
            // The area spans the body's height minus the strip and a 6-unit space, and hangs from
            // the top, leaving the strip at the bottom.
            gridArea.sizeDelta = new Vector2(listWidth, -(pagerH + 6));
            At(pager, new Vector2(0, 0), new Vector2(0, 0), 0, 0, listWidth, pagerH);
            card.anchorMin = new Vector2(1, 0);
            card.anchorMax = new Vector2(1, 1);
            card.pivot = new Vector2(1, 1);
            card.anchoredPosition = Vector2.zero;
            card.sizeDelta = new Vector2(cardWidth, 0);
            FollowInk(gridInk, gridArea, 6f);
            FollowInk(cardInk, card, 6f);

            // The usable width left after the viewport insets on both sides and the scrollbar
            // room.
            float inner = listWidth - 2f * S(10) - S(12);
            bool list = Plugin.ListView.Value;
            float gap = S(6);                // space between cells
            float rowHeight = SG(44);        // a row of the list view
            // nameExtra is the extra height that SG's scaling gives over S at 36; it is added to
            // each grid cell.
            nameExtra = SG(36) - S(36);
            // The cell width the columns setting gives on the base window width with its default card.
            float baseCard = Mathf.Round(Mathf.Clamp(W0 * 0.40f, S(280), S(400)));
            // Example with S as identity, W0 1200, Pad 20, Gap 8 and 5 columns: baseCard 400 and
            // 1200 − 40 − 400 − 8 − 20 − 12 − 24 = 696, giving cells 139.2 wide.
            float bodyInner = W0 - 2f * Pad - baseCard - Gap
                            - 2f * S(10) - S(12) - (Plugin.Columns.Value - 1) * gap;
            float cellWidth = bodyInner / Plugin.Columns.Value;
            // The count is how many of those cells fit, but never fewer than the setting and never
            // more than 24. With inner 728: (728 + 6) / 145.2 + 0.02 = 5.07, so 5 columns; with
            // inner 1000 it gives 6. The 0.02 lets a width that is a hair short still count the
            // extra column.
            int cols = list ? 1 : Mathf.Clamp(Mathf.FloorToInt((inner + gap) / (cellWidth + gap) + 0.02f), Plugin.Columns.Value, 24);
            // The cells share the inner width evenly, so a wider window widens them until another
            // column fits.
            float cw = (inner - (cols - 1) * gap) / cols;
            // Grid cells are 1.1 times their width plus nameExtra; in the list view, every row has
            // a fixed height.
            float ch = list ? rowHeight : cw * 1.1f + nameExtra;
            columns = cols;
            cellW = Mathf.Floor(cw);
            cellH = Mathf.Floor(ch);
            cellGap = gap;
            // The list view has a single column, so a dash is shown instead of a number.
            if (columnCount != null) columnCount.text = list ? "—" : cols.ToString();
            // Each card's Entry is cleared, so Fill assigns entries afresh at the new sizes.
            foreach (Card c in cards) c.Entry = null;
            Fill();
        }
    }
}
