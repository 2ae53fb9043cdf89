/*
 * Builds and fills the detail card of the crafting menu: a portrait of the chosen thing (a 3D
 * model texture or a 2D icon), its name and quality, a scrolling text area for the description,
 * set and stats, a requirements grid, an amount row, and a craft button that a progress bar covers
 * while crafting. BuildCard creates every element once and keeps it in the class's shared static
 * fields, which RefreshCard and the rest of Window read and change. The card is laid out from both
 * ends: the craft button, amount row, requirements and their header stack up from the bottom,
 * while the portrait and titles run down from the top, and the text area takes whatever lies
 * between. SetAmount and OnCraft pass clicks on to Craft and Dismantle and then redraw the card
 * through RefreshCard. ShowReqs grows a pool of requirement cells as needed and shows, hides or
 * colours each one from the list it is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CraftMenu;

/// <summary>
/// The menu: one card, small tiles, the woodcut look — flat tiles, gold frames,
/// parchment text. A card shows the thing big, its name and what it takes.
/// </summary>
internal static partial class Window
{
    /// <summary>The card: the chosen thing big, what it is, what it takes.</summary>
    private static void BuildCard()
    {
        card = Rect(body, "card");
        // When the skin has no "card_panel" sprite, the card falls back to the inset panel look.
        Skin.Panel(card.gameObject, Skin.Get("card_panel") != null ? "card_panel" : "panel_inset",
            new Color(0f, 0f, 0f, 0.4f));
        cardInk = Ink(card, 6f, 0.7f);

        // bottom is the same S(12) as the padding p, so the bottom stack starts p above the card's
        // lower edge.
        float bottom = S(12f), amountGap = S(6f);
        float craftH = S(50f), amountH = S(44f), p = S(12f);
        // When SG and S scale alike, the last two terms cancel and reqH is just S(108); a larger
        // SG gives the grid extra height for bigger text.
        float reqH = S(108f) + SG(32f) - S(32f);   // room for wrapped names and long counts
        float headerH = SG(26f);
        // actions is the height of everything stacked from the bottom: the margin, craft button,
        // gap, amount row, gap, requirement grid, the S(2) spacer, header and one more gap. The
        // portrait may not claim any of it.
        float actions = bottom + craftH + amountGap + amountH + amountGap + reqH + S(2f) + headerH + amountGap;
        // usable is the window's height below the body's top, less the padding; it bounds the
        // whole card.
        float usable = H - bodyTop - Pad;
        float topBar = S(28f);

        previewTick = MakeButton(card, "preview", Skin.Get("checkbox_empty") != null ? "checkbox_empty" : "utility_normal",
            null, null, new Color(0f, 0f, 0f, 0.5f));
        // Anchored to the top-left corner: p in from the left and S(2) short of p down from the
        // top, so it lines up with the VNEI button's row.
        At((RectTransform)previewTick.transform, new Vector2(0, 1), new Vector2(0, 1), p, -p + S(2f), S(22f), S(22f));
        var previewMarkRect = Rect(previewTick.transform, "mark");
        Stretch(previewMarkRect, 3, 3, 3, 3);
        previewMark = Skin.Icon(previewMarkRect.gameObject, "check");
        // The click only flips the ShowPreview setting; nothing here changes previewMark.
        previewTick.onClick.AddListener(() => { Plugin.ShowPreview.Value = !Plugin.ShowPreview.Value; });
        previewLabel = Label(card, "preview label", FontKind.Serif, 14f, TextAlignmentOptions.MidlineLeft, Text, true, false);
        At(previewLabel.rectTransform, new Vector2(0, 1), new Vector2(0, 1), p + S(28f), -p + S(2f), S(160f), S(22f));
        Say(previewLabel, "Превью предмета", "Item preview");

        // The VNEI button exists only when Vnei.Present is true at build time, and no field keeps
        // it.
        if (Vnei.Present)
        {
            var vnei = MakeButton(card, "vnei", "button_normal", "button_selected", "button_pressed", new Color(0f, 0f, 0f, 0.5f));
            At((RectTransform)vnei.transform, new Vector2(1, 1), new Vector2(1, 1), -p, -p + S(4f), S(74f), S(26f));
            var vneiIcon = Rect(vnei.transform, "icon");
            At(vneiIcon, new Vector2(0, 0.5f), new Vector2(0, 0.5f), S(5f), 0f, S(18f), S(18f));
            Skin.Icon(vneiIcon.gameObject, "search");
            var vneiText = Label(vnei.transform, "text", FontKind.Serif, 13f, TextAlignmentOptions.Center, Gold, true, false);
            Stretch(vneiText.rectTransform, S(24f), 0f, S(4f), 0f);
            vneiText.text = "VNEI";
            vnei.onClick.AddListener(OpenInVnei);
            Tooltip(vnei, "Открыть предмет в VNEI: где добыть, куда идёт", "Open the item in VNEI: where to get it, what it goes into");
        }

        // The portrait gets whatever height is left after the bottom stack, the top bar, the title
        // bands and S(190) kept for text. It never drops below S(120) and never exceeds 90% of the
        // card's inner width. For example, cardWidth 400 and p 12 cap it at 0.9 × 376 = 338.4.
        float portTall = Mathf.Clamp(usable - actions - topBar - S(8f) - SG(30f) - SG(20f) - S(190f), S(120f), (cardWidth - 2f * p) * 0.9f);
        // portraitTall, portraitShort and portraitTop are shared fields; here the short height is
        // set to 0.
        portraitTall = portTall;
        portraitShort = 0f;
        portraitTop = p + topBar;
        var portNode = Rect(card, "portrait");
        portraitRect = portNode;
        Band(portNode, portraitTop, portTall, p, p);
        var portBg = portNode.gameObject.AddComponent<Image>();
        portBg.sprite = FlatSprite();
        portBg.type = Image.Type.Sliced;
        portBg.color = new Color(0f, 0f, 0f, 0.45f);
        portBg.raycastTarget = false;

        // The 3D model, shown through its own texture.
        portrait = Rect(portNode, "model").gameObject.AddComponent<RawImage>();
        // The model square takes the smaller of the inner width and the portrait height, less 8,
        // so it fits both ways. An inner width of 376 and a height of 300 give a side of 292.
        var side = Mathf.Min(cardWidth - 2 * p, portTall) - 8f;
        At(portrait.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), 0, 0, side, side);
        portrait.raycastTarget = false;

        // The 2D drawing, for when the model is not shown.
        portraitIcon = Rect(portNode, "icon").gameObject.AddComponent<Image>();
        Stretch(portraitIcon.rectTransform, S(30f), S(30f), S(30f), S(30f));
        portraitIcon.preserveAspect = true;
        portraitIcon.raycastTarget = false;
        // Uses the same material as the inventory's recipe icon when there is one, and none
        // otherwise.
        portraitIcon.material = inv.m_recipeIcon != null ? inv.m_recipeIcon.material : null;

        // the 3D tick, sitting on the portrait's own corner
        var tick3D = MakeButton(portNode, "3d", Skin.Get("checkbox_empty") != null ? "checkbox_empty" : "utility_normal",
            null, null, new Color(0f, 0f, 0f, 0.5f));
        // Sits in the portrait's bottom-right corner, amountGap in from both edges.
        At((RectTransform)tick3D.transform, new Vector2(1, 0), new Vector2(1, 0), -amountGap, amountGap, S(26f), S(26f));
        var tick3DMark = Rect(tick3D.transform, "mark");
        Stretch(tick3DMark, 3, 3, 3, 3);
        portraitMark = Skin.Icon(tick3DMark.gameObject, "check");
        tick3D.onClick.AddListener(() => { Plugin.Portrait3D.Value = !Plugin.Portrait3D.Value; });
        var tick3DLabel = Label(portNode, "3d label", FontKind.Serif, 13f, TextAlignmentOptions.MidlineRight, Text, true, false);
        // Placed amountGap + S(30) from the right edge; the tick is S(26) wide, so the label ends
        // S(4) short of it.
        At(tick3DLabel.rectTransform, new Vector2(1, 0), new Vector2(1, 0), -amountGap - S(30f), amountGap, S(40f), S(26f));
        tick3DLabel.text = "3D";

        star = Utility(portNode, "star", "favorite", S(36f), S(22f));
        At((RectTransform)star.transform, new Vector2(1, 1), new Vector2(1, 1), -amountGap, -amountGap, S(36f), S(36f));
        star.onClick.AddListener(() =>
        {
            // With nothing selected, the star does nothing.
            if (selected != null)
            {
                Favourites.Toggle(selected.Prefab);
                // Clears Entry on every card first, then runs Visible and redraws this card, in
                // that order.
                foreach (var c in cards) c.Entry = null;
                Visible();
                RefreshCard();
            }
        });
        Tooltip(star, "В избранное", "Favourite");
        // Variant: which style the thing is cast in; a click picks another.
        variant = MakeButton(portNode, "variant", "button_normal", "button_selected", "button_pressed",
            new Color(0f, 0f, 0f, 0.5f));
        At((RectTransform)variant.transform, new Vector2(0, 0), new Vector2(0, 0), amountGap, amountGap, S(90f), S(30f));
        var vtext = Label(variant.transform, "text", FontKind.Serif, 13f, TextAlignmentOptions.Center, Gold, true, false);
        Stretch(vtext.rectTransform, 0, 0, 0, 0);
        Say(vtext, "Стиль", "Style");
        // selected is passed as it stands at click time, even if it is null.
        variant.onClick.AddListener(() => Craft.ChooseVariant(selected));

        // the titles live below the portrait
        float nameY = portraitTop + portTall + S(8f);
        nameTop = S(8f);
        cardName = Label(card, "name", FontKind.Serif, 22f, TextAlignmentOptions.MidlineLeft, UiLook.Tint("title", ItemName), true, true);
        // Auto-sizing lets a long name shrink from FT(22) down to FT(14) to fit its band.
        cardName.enableAutoSizing = true;
        cardName.fontSizeMin = FT(14f);
        cardName.fontSizeMax = FT(22f);
        Band(cardName.rectTransform, nameY, SG(30f), S(14f), S(14f)); nameY += SG(30f);
        cardQuality = Label(card, "quality", FontKind.Sans, 14f, TextAlignmentOptions.MidlineLeft, Gold, false, true);
        cardQuality.overflowMode = TextOverflowModes.Overflow;
        Band(cardQuality.rectTransform, nameY, SG(18f), S(14f), S(14f)); nameY += SG(20f);

        // the one button that matters, right there to be found
        craft = MakeButton(card, "craft", "button_normal", "button_selected", "button_pressed",
            new Color(0.2f, 0.12f, 0.05f, 0.9f));
        // Anchored bottom-left at (p, p) and as wide as the card's inner width.
        At((RectTransform)craft.transform, new Vector2(0, 0), new Vector2(0, 0), p, p, cardWidth - 2 * p, craftH);
        craftLabel = Label(craft.transform, "text", FontKind.Serif, 22f, TextAlignmentOptions.Center, Gold, true, false);
        Stretch(craftLabel.rectTransform, 0, 0, 0, 0);
        craft.onClick.AddListener(OnCraft);

        // Replaces the button in the same spot while crafting; a click cancels it.
        progress = Rect(card, "progress");
        // The progress panel has exactly the craft button's rectangle. It starts hidden, so the
        // button shows until this is switched on elsewhere.
        At(progress, new Vector2(0, 0), new Vector2(0, 0), p, p, cardWidth - 2 * p, craftH);
        var progressBg = progress.gameObject.AddComponent<Image>();
        progressBg.sprite = FlatSprite();
        progressBg.type = Image.Type.Sliced;
        progressBg.color = new Color(0f, 0f, 0f, 0.75f);

        var barRect = Rect(progress, "bar");
        // The bar hangs from the left edge and fills the panel's height less 4 at the top and
        // bottom.
        barRect.anchorMin = new Vector2(0, 0);
        barRect.anchorMax = new Vector2(0, 1);
        barRect.pivot = new Vector2(0, 0.5f);
        barRect.offsetMin = new Vector2(4, 4);
        // With both horizontal offsets at 4 and both anchors at x 0, the bar starts with zero
        // width.
        barRect.offsetMax = new Vector2(4, -4);
        progressBar = barRect.gameObject.AddComponent<Image>();
        var barSrc = inv.m_craftProgressBar != null && inv.m_craftProgressBar.m_bar != null
            ? inv.m_craftProgressBar.m_bar.GetComponent<Image>() : null;
        // Takes the vanilla craft progress bar's sprite and colour when they exist, as a Filled
        // image; otherwise it is a plain orange flat tint.
        if (barSrc != null && barSrc.sprite != null)
        {
            progressBar.sprite = barSrc.sprite;
            progressBar.type = Image.Type.Filled;
            progressBar.color = barSrc.color;
        }
        else
        {
            progressBar.color = new Color(1f, 0.7f, 0.36f, 0.9f);
        }
        progressBar.raycastTarget = false;

        progressText = Label(progress, "text", FontKind.Serif, 18f, TextAlignmentOptions.Center, Color.white, true, false);
        Stretch(progressText.rectTransform, 0, 0, 0, 0);

        // The whole panel acts as a button with no visual transition; clicking anywhere on it
        // calls Craft.Cancel.
        progressCancel = progress.gameObject.AddComponent<Button>();
        progressCancel.targetGraphic = progressBg;
        progressCancel.transition = Selectable.Transition.None;
        progressCancel.onClick.AddListener(Craft.Cancel);
        progress.gameObject.SetActive(false);

        // how many — only here, where the thing is made
        amountRow = Rect(card, "amount");
        // The amount row sits amountGap above the craft button.
        At(amountRow, new Vector2(0, 0), new Vector2(0, 0), p, p + craftH + amountGap, cardWidth - 2 * p, amountH);
        minus = Utility(amountRow, "minus", "minus", amountH, S(20f));
        At((RectTransform)minus.transform, new Vector2(0, 0.5f), new Vector2(0, 0.5f), 0, 0, amountH, amountH);
        // Both arrows go through SetAmount, which clamps the value, so pressing minus at 1 stays
        // at 1.
        minus.onClick.AddListener(() => SetAmount(Craft.Amount - 1));
        plus = Utility(amountRow, "plus", "plus", amountH, S(20f));
        At((RectTransform)plus.transform, new Vector2(1, 0.5f), new Vector2(1, 0.5f), 0, 0, amountH, amountH);
        plus.onClick.AddListener(() => SetAmount(Craft.Amount + 1));
        amountField = Field(amountRow, "count", "1", "1");
        amountField.contentType = TMP_InputField.ContentType.IntegerNumber;
        // At most two characters can be typed. A value such as "-5" is still accepted by the
        // field, and SetAmount clamps it to 1.
        amountField.characterLimit = 2;
        // The field fills what is left between the two square buttons, less two gaps.
        At((RectTransform)amountField.transform, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), 0f, 0f, cardWidth - 2 * p - 2 * amountH - 2 * amountGap, amountH);
        foreach (var t in amountField.GetComponentsInChildren<TMP_Text>(true))
        {
            t.alignment = TextAlignmentOptions.Center;
            t.fontSize = F(20f);
        }
        // Empty or unparsable text counts as 1.
        amountField.onEndEdit.AddListener(s => SetAmount(int.TryParse(s, out var n) ? n : 1));

        // what it takes, right above the button
        var reqY = p + craftH + amountGap + amountH + amountGap;
        reqRow = Rect(card, "required");
        At(reqRow, new Vector2(0, 0), new Vector2(0, 0), p, reqY, cardWidth - 2 * p, reqH);
        var reqPanel = Skin.Panel(reqRow.gameObject, "requirements_panel", new Color(0f, 0f, 0f, 0f));
        // The panel is drawn only when the skin has a "requirements_panel" sprite; its tint is
        // fully transparent.
        reqPanel.enabled = Skin.Get("requirements_panel") != null;
        var reqLayout = reqRow.gameObject.AddComponent<GridLayoutGroup>();
        var gridPad = (int)S(8f);
        reqLayout.padding = new RectOffset(gridPad, gridPad, gridPad, gridPad);
        reqLayout.spacing = new Vector2(S(5f), S(5f));
        // Starts at four columns. With an inner width of 376, gridPad 8 and spacing 5: floor((376
        // − 16 − 15) / 4) = 86. ShowReqs recomputes this each time.
        reqLayout.cellSize = new Vector2(Mathf.Floor((cardWidth - 2 * p - 2 * gridPad - 3 * S(5f)) / 4f), reqH - 2 * gridPad);
        reqLayout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        reqLayout.constraintCount = 4;
        reqLayout.childAlignment = TextAnchor.MiddleLeft;

        reqHeader = Rect(card, "required header");
        // The header sits S(2) above the grid.
        At(reqHeader, new Vector2(0, 0), new Vector2(0, 0), p, reqY + reqH + S(2f), cardWidth - 2 * p, headerH);
        // ornament behind the title
        var reqHeaderPanel = Skin.Panel(reqHeader.gameObject, "header_ornament", new Color(0f, 0f, 0f, 0.35f));
        reqHeaderPanel.raycastTarget = false;
        reqTitle = Label(reqHeader, "title", FontKind.Serif, 16f, TextAlignmentOptions.Center, Gold, true, true);
        Stretch(reqTitle.rectTransform, 0, 0, 0, 0);
        // everything between the requirements header and the titles is the text
        // area; whatever the text needs scrolls inside it
        var contentTop = reqY + reqH + S(2f) + headerH + amountGap;

        cardScroll = Rect(card, "text");
        cardScroll.anchorMin = new Vector2(0, 0);
        cardScroll.anchorMax = new Vector2(1, 1);
        // The text area is inset S(14) on both sides, with its bottom at contentTop and its top
        // nameY below the card's top.
        cardScroll.offsetMin = new Vector2(S(14f), contentTop);
        cardScroll.offsetMax = new Vector2(-S(14f), -nameY);
        // RectMask2D clips the scrolled content to the viewport.
        cardScroll.gameObject.AddComponent<RectMask2D>();
        // the plugin's own scrollbar (see MakeScrollbar)
        cardScrollbar = MakeScrollbar(cardScroll, true);
        // The transparent image gives the viewport a raycast target, so drags on empty space reach
        // the ScrollRect.
        cardScroll.gameObject.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0);
        var cardScrollRect = cardScroll.gameObject.AddComponent<ScrollRect>();
        cardContent = Rect(cardScroll, "content");
        cardContent.anchorMin = new Vector2(0, 1);
        cardContent.anchorMax = new Vector2(1, 1);
        cardContent.pivot = new Vector2(0.5f, 1);
        cardContent.anchoredPosition = Vector2.zero;
        // Content is pinned to the top. The 100 height is only a starting value; the
        // ContentSizeFitter resizes it to the layout's preferred height.
        cardContent.sizeDelta = new Vector2(0, 100);
        var contentVert = cardContent.gameObject.AddComponent<VerticalLayoutGroup>();
        contentVert.spacing = amountGap;
        contentVert.childControlWidth = true;
        contentVert.childControlHeight = true;
        contentVert.childForceExpandWidth = true;
        contentVert.childForceExpandHeight = false;
        cardContent.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        cardScrollRect.content = cardContent;
        cardScrollRect.viewport = cardScroll;
        cardScrollRect.horizontal = false;
        cardScrollRect.vertical = true;
        // the wheel is handled by Wheel, with its own stride
        cardScrollRect.scrollSensitivity = 0;
        cardScrollRect.movementType = ScrollRect.MovementType.Clamped;
        Wheel.On(cardScrollRect, () => S(90f));
        cardScrollRect.verticalScrollbar = cardScrollbar;
        cardScrollRect.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;
        cardDesc = Label(cardContent, "description", FontKind.Sans, 17f, TextAlignmentOptions.TopLeft, Text, false, true);
        cardDesc.textWrappingMode = TextWrappingModes.Normal;
        cardDesc.overflowMode = TextOverflowModes.Overflow;

        setBlock = Rect(cardContent, "set");
        Skin.Panel(setBlock.gameObject, "tooltip", new Color(0f, 0f, 0f, 0.4f));
        var setLayout = setBlock.gameObject.AddComponent<VerticalLayoutGroup>();
        setLayout.padding = new RectOffset((int)S(56f), (int)S(10f), (int)S(8f), (int)S(8f));   // text clear of the set piece's icon
        setLayout.spacing = 1f;
        setLayout.childControlWidth = true;
        setLayout.childControlHeight = true;
        setLayout.childForceExpandWidth = true;
        setLayout.childForceExpandHeight = false;
        var setIconRect = Rect(setBlock, "icon");     // the piece's own icon, pinned over its block
        At(setIconRect, new Vector2(0, 0.5f), new Vector2(0, 0.5f), S(10f), 0f, S(36f), S(36f));
        setIcon = setIconRect.gameObject.AddComponent<Image>();
        setIcon.preserveAspect = true;
        setIcon.raycastTarget = false;
        // ignoreLayout keeps the icon out of the vertical stack, so its At placement holds and the
        // left padding keeps the text clear of it.
        setIconRect.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
        setTitle = Label(setBlock, "title", FontKind.Sans, 14f, TextAlignmentOptions.TopLeft, Muted, false, true);
        setName = Label(setBlock, "name", FontKind.Serif, 18f, TextAlignmentOptions.TopLeft, Green, true, true);
        setText = Label(setBlock, "text", FontKind.Sans, 15f, TextAlignmentOptions.TopLeft, Text, false, true);
        setText.textWrappingMode = TextWrappingModes.Normal;
        setText.overflowMode = TextOverflowModes.Overflow;

        cardStats = Label(cardContent, "stats", FontKind.Sans, 17f, TextAlignmentOptions.TopLeft, Text, false, true);
        cardStats.textWrappingMode = TextWrappingModes.Normal;
        cardStats.overflowMode = TextOverflowModes.Overflow;
    }

    private static void SetAmount(int n)
    {
        // The cap is Craft.MaxAmount, except on the Dismantle tab with an item chosen, where it is
        // the item's stack size and at least 1. With a stack of 5, a request of 7 becomes 5; a
        // stack of 0 still allows 1.
        var max = Craft.MaxAmount;
        if (selected != null && Recipes.Current == Recipes.Tab.Dismantle && selected.Item != null)
        {
            max = Mathf.Max(1, selected.Item.m_stack);
        }
        Craft.Amount = Mathf.Clamp(n, 1, max);
        // The card is redrawn after every change, even when the clamp leaves the amount the same.
        RefreshCard();
    }

    private static void OnCraft()
    {
        // Nothing happens without a selection.
        if (selected == null) return;
        if (Recipes.Current == Recipes.Tab.Dismantle)
        {
            // Dismantle takes the amount from the amount row.
            Dismantle.Run(selected, Craft.Amount);
        }
        else
        {
            // Craft passes Craft.Now. Every other non-dismantle tab passes 1.
            Craft.Start(selected, Recipes.Current == Recipes.Tab.Craft ? Craft.Now : 1);
        }
        // Redrawn after either path, so the button and progress panel can reflect the new state.
        RefreshCard();
    }

    // a requirement cell: icon, amount, name
    private static Req ReqCell()
    {
        // Each new cell is parented under reqRow, so the grid places it, and it is appended to the
        // shared reqs pool.
        var r = new Req();
        var cell = Rect(reqRow, "resource");
        r.Go = cell.gameObject;
        // Uses the "req_cell" sprite when the skin has one, and the normal slot look otherwise.
        Skin.Panel(r.Go, Skin.Get("req_cell") != null ? "req_cell" : "slot_normal", new Color(0f, 0f, 0f, 0.5f));
        // cell size is solved to fit the column: text height reserved, the icon
        // takes what is left
        float cellH = reqRow.GetComponent<GridLayoutGroup>().cellSize.y;
        float nameH = Mathf.Max(SG(14f), Mathf.Ceil(FT(10f) * 1.35f));
        float amountH = Mathf.Max(SG(16f), Mathf.Ceil(FT(13f) * 1.35f));
        // The icon never shrinks below S(12), even if the text takes the whole cell.
        float iconSide = Mathf.Max(S(12f), cellH - S(3f) - nameH - amountH - S(4f));
        var iconRect = Rect(cell, "icon");
        // The icon's top sits just under the name band, which runs S(3) from the cell's top.
        At(iconRect, new Vector2(0.5f, 1), new Vector2(0.5f, 1), 0, -(S(3f) + nameH), iconSide, iconSide);
        r.Icon = iconRect.gameObject.AddComponent<Image>();
        r.Icon.preserveAspect = true;
        r.Icon.raycastTarget = false;
        r.Icon.material = inv.m_recipeIcon != null ? inv.m_recipeIcon.material : null;
        r.Name = Label(cell, "name", FontKind.Sans, 10f, TextAlignmentOptions.Top, Text, false, true);
        r.Name.enableAutoSizing = true;
        r.Name.fontSizeMin = FT(7f);
        r.Name.fontSizeMax = FT(10f);
        Band(r.Name.rectTransform, S(3f), nameH, S(3f), S(3f));
        r.Amount = Label(cell, "amount", FontKind.Sans, 13f, TextAlignmentOptions.Bottom, Text, true, true);
        r.Amount.rectTransform.anchorMin = new Vector2(0, 0);
        r.Amount.rectTransform.anchorMax = new Vector2(1, 0);
        r.Amount.rectTransform.pivot = new Vector2(0.5f, 0);
        // The amount is pinned S(2) above the cell's bottom and is S(4) narrower than the cell.
        r.Amount.rectTransform.anchoredPosition = new Vector2(0, S(2f));
        r.Amount.rectTransform.sizeDelta = new Vector2(-S(4f), amountH);
        r.Amount.enableAutoSizing = true;
        // Taking the smaller of the two keeps the minimum size at or below the maximum.
        r.Amount.fontSizeMin = Mathf.Min(FT(8f), FT(13f));
        r.Amount.fontSizeMax = FT(13f);
        r.Amount.overflowMode = TextOverflowModes.Overflow;
        r.Amount.raycastTarget = false;
        // The tooltip text is filled in per entry by ShowReqs.
        r.Go.AddComponent<UITooltip>().m_tooltipPrefab = TooltipPrefab();
        reqs.Add(r);
        return r;
    }

    /// <summary>
    /// Each entry is (icon, title, have, need, fits). Cells are only added, never removed; any
    /// beyond the list's length are hidden and keep their old contents.
    /// </summary>
    private static void ShowReqs(List<(Sprite, string, int, int, bool)> list)
    {
        while (reqs.Count < list.Count) ReqCell();
        var layout = reqRow.GetComponent<GridLayoutGroup>();
        // Every entry goes on one row, and the column count never drops below four, so one to
        // three entries keep quarter-width cells. For example, six entries in a width of 360 with
        // spacing 5 get floor((360 − 25) / 6) = 55 each.
        var n = Mathf.Max(4, list.Count);      // the vanilla column's width, not the real count's
        var width = reqRow.rect.width - layout.padding.horizontal;
        layout.constraintCount = n;
        layout.cellSize = new Vector2(Mathf.Floor((width - (n - 1) * layout.spacing.x) / n), layout.cellSize.y);
        for (int i = 0; i < reqs.Count; i++)
        {
            var slot = reqs[i];
            bool on = i < list.Count;
            slot.Go.SetActive(on);
            if (!on) continue;
            var (icon, title, have, need, fits) = list[i];
            slot.Icon.sprite = icon;
            // A null sprite hides the icon rather than drawing an empty image.
            slot.Icon.enabled = icon != null;
            slot.Name.text = title;
            slot.Go.GetComponent<UITooltip>().m_text = title;
            // A "fits" entry shows only the needed count in green, so a need of 3 reads "+3".
            if (fits)
            {
                slot.Amount.text = "+" + need;
                slot.Amount.color = Green;
            }
            else
            {
                // Otherwise the cell shows have/need, such as "2/5", in red unless have reaches
                // need.
                slot.Amount.text = $"{have}/{need}";
                // When the NoCraftCost global key is set, the count always shows green, even when
                // have is below need.
                slot.Amount.color = (have >= need || (ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoCraftCost)))
                    ? Green : Red;
            }
        }
    }

    private static void Set(TMP_Text t, string s)
    {
        // The text is written only when it differs, and a null label is ignored.
        if (t != null && t.text != s) t.text = s;
    }
}
