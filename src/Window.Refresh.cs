using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CraftMenu;

/// <summary>
/// The crafting window's own interface, built by hand.
/// </summary>
internal static partial class Window
{
    internal static void RefreshCard()
    {
        if (!Ready || card == null)
            return;
        var entry = selected;
        bool chosen = entry != null;
        portrait.gameObject.SetActive(false);
        portraitIcon.gameObject.SetActive(chosen);
        cardName.gameObject.SetActive(chosen);
        cardQuality.gameObject.SetActive(chosen);
        cardScroll.gameObject.SetActive(chosen);
        reqRow.gameObject.SetActive(chosen);
        reqHeader.gameObject.SetActive(chosen);
        amountRow.gameObject.SetActive(chosen);
        craft.gameObject.SetActive(chosen);
        star.gameObject.SetActive(chosen);
        variant.gameObject.SetActive(false);
        if (!chosen)
        {
            Preview.Hide();
            progress.gameObject.SetActive(false);
            return;
        }

        var local = Player.m_localPlayer;
        Recipes.Tab tab = Recipes.Current;
        // what the card shows is the stored item itself, or the recipe's own result; the upgrade's is the
        // same one, one quality higher. The variant - the stored item's, or the game's selector - picks the icon.
        ItemDrop.ItemData data = entry.Item ?? entry.Recipe.m_item.m_itemData;
        // Without a stored item the recipe's result is shown at quality 1. On the upgrade tab a
        // quality-2 item is shown as quality 3; elsewhere the item's own quality is shown.
        int quality = entry.Item == null ? 1 : tab == Recipes.Tab.Upgrade ? entry.Item.m_quality + 1 : entry.Item.m_quality;
        int pick = entry.Item != null ? entry.Item.m_variant : inv.m_selectedVariant;

        // the preview renders in pixels: the portrait's height in canvas units times the canvas scale.
        if (rootCanvas == null)
            rootCanvas = root.GetComponentInParent<Canvas>();
        // With portraitTall 200 and a canvas scale of 1.5, the preview is rendered 300 pixels
        // tall. Without a canvas the scale is taken as 1.
        float pix = portraitTall * (rootCanvas != null ? rootCanvas.scaleFactor : 1f);

        // in the list view the preview is always shown, so its switch is hidden.
        bool listed = Plugin.ListView.Value;
        bool shown = listed || Plugin.ShowPreview.Value;
        previewTick.gameObject.SetActive(!listed);
        previewLabel.gameObject.SetActive(!listed);
        if (previewMark != null)
            previewMark.enabled = previewMark.sprite != null && Plugin.ShowPreview.Value;

        // the game's own model over its own frame; with the model off - or the preview off altogether - the
        // frame takes the item's icon, the variant's when there are several.
        bool show3D = shown && Plugin.Portrait3D.Value ? Preview.Show(entry.Recipe.m_item.gameObject, pix) : Preview.ClearAndFalse();
        portrait.gameObject.SetActive(show3D);
        PortraitHeight(shown);
        portrait.texture = Preview.Texture;
        portraitIcon.gameObject.SetActive(!show3D);
        var variants = entry.Shared.m_icons;
        // The variant is clamped into the icon list, so a pick of 5 with three icons shows icon 2.
        // With no variant icons the entry's own icon is used.
        portraitIcon.sprite = variants != null && variants.Length > 0 ? variants[Mathf.Clamp(pick, 0, variants.Length - 1)] : entry.Icon;
        Lit(star, Favourites.Has(entry.Prefab), "utility_normal", "utility_selected");
        if (portraitMark != null)
            portraitMark.enabled = portraitMark.sprite != null && Plugin.Portrait3D.Value;
        // The variant selector only appears on the craft tab, and only for items with more than
        // one variant.
        variant.gameObject.SetActive(tab == Recipes.Tab.Craft && entry.Shared.m_variants > 1);

        // The amount suffix is shown only for recipes that yield more than one. A recipe of 3 at
        // Craft.Amount 4 reads " x12".
        Set(cardName, entry.Name + (tab == Recipes.Tab.Craft && entry.Recipe.m_amount > 1 ? " x" + (entry.Recipe.m_amount * Craft.Amount) : ""));
        if (tab == Recipes.Tab.Upgrade && entry.Item != null)
            Set(cardQuality, Plugin.T("Качество: ", "Quality: ") + entry.Item.m_quality + " » " + (entry.Item.m_quality + 1));
        else if (entry.Item != null)
            Set(cardQuality, Plugin.T("Качество: ", "Quality: ") + entry.Item.m_quality + (entry.Item.m_stack > 1 ? Plugin.T("   В стопке: ", "   In stack: ") + entry.Item.m_stack : ""));
        else
            Set(cardQuality, entry.Recipe.m_craftingStation != null ? Localization.instance.Localize(entry.Recipe.m_craftingStation.m_name) + " " + entry.StationLevel : "");

        string tip;
        try
        {
            // crafting shows the stack one craft of the chosen amount builds; dismantling shows none.
            tip = ItemDrop.ItemData.GetTooltip(data, quality, tab != Recipes.Tab.Dismantle, Game.m_worldLevel, tab == Recipes.Tab.Craft ? entry.Recipe.m_amount * Craft.Amount : -1);
        }
        catch (Exception e)
        {
            Plugin.Debug("tooltip: " + e.Message);
            // In the fallback the tip is the description itself, so the strip below empties it and
            // the text appears only in the description field.
            tip = entry.Shared.m_description ?? "";
        }
        string desc = entry.Shared.m_description ?? "";
        // The description is cut from the front of the tip because the card shows it in its own
        // field.
        if (tip.StartsWith(desc))
            tip = tip.Substring(desc.Length);
        // the game's tooltip opens with the item's description and carries the set block as well - the card
        // has its own places for both.
        var status = entry.Shared.m_setStatusEffect;
        setBlock.gameObject.SetActive(status != null);
        if (status != null)
        {
            // The set lines are removed from the stats only when the set block below shows them.
            tip = SetLine.Replace(tip, "");
            setIcon.sprite = status.m_icon;
            setIcon.enabled = status.m_icon != null;
            Set(setTitle, Plugin.T("Бонус полного комплекта (", "Full set bonus (") + entry.Shared.m_setSize + Plugin.T(" части):", " parts):"));
            Set(setName, Localization.instance.Localize(status.m_name));
            Set(setText, Localization.instance.Localize(status.m_tooltip));
        }
        if (entry.Recipe.m_requireOnlyOneIngredient && tab != Recipes.Tab.Dismantle) // vanilla's own note under the list
            tip += "\n\n<color=orange>$inventory_onlyoneingredient</color>";
        Set(cardDesc, Localization.instance.Localize(desc).Trim());
        cardDesc.gameObject.SetActive(cardDesc.text.Length > 0);
        Set(cardStats, Localization.instance.Localize(tip).Trim('\n', ' '));
        // Same() compares both recipe and source item, so another copy of the same recipe counts
        // as a new item.
        if (!entry.Same(shownEntry) || shownTab != tab) // a new item starts at its top - the variant or the amount changing does not
        {
            shownEntry = entry;
            shownTab = tab;
            cardScroll.GetComponent<ScrollRect>().verticalNormalizedPosition = 1f;
        }

        // On the dismantle tab Have stays 0 and Got is true, so returned items are never marked as
        // missing.
        var reqs = new List<(Sprite Icon, string Name, int Have, int Need, bool Got)>();
        if (tab == Recipes.Tab.Dismantle)
        {
            reqTitle.text = Plugin.T("ВЕРНЁТСЯ", "RETURNED");
            foreach ((ItemDrop res, int count) in Dismantle.Returns(entry.Item, entry.Recipe, Craft.Amount))
                reqs.Add((res.m_itemData.GetIcon(), Localization.instance.Localize(res.m_itemData.m_shared.m_name), 0, count, true));
        }
        else
        {
            reqTitle.text = Plugin.T("ТРЕБУЕТСЯ", "REQUIRED");
            var station = local != null ? local.GetCurrentCraftingStation() : null;
            // Craft costs scale with the current batch count; an upgrade is always a single one.
            int mult = tab == Recipes.Tab.Craft ? Craft.Now : 1;
            foreach (var pair in entry.Recipe.m_resources)
            {
                if (pair.m_resItem == null)
                    continue;
                // At a station, only the resources whose upgrader flag matches the station's are
                // listed. Without a station, upgrader resources are dropped.
                if (station != null && station.m_upgrader != pair.m_upgraderResource)
                    continue;
                if (station == null && pair.m_upgraderResource)
                    continue;
                // The amount depends on the shown quality: 4 per craft at a batch of 3 lists 12.
                // Resources that need nothing at this quality are left out.
                int count = pair.GetAmount(quality) * mult;
                if (count <= 0)
                    continue;
                int have = local != null ? Stock.Have(local, pair, quality, mult) : 0;
                reqs.Add((pair.m_resItem.m_itemData.GetIcon(), Localization.instance.Localize(pair.m_resItem.m_itemData.m_shared.m_name), have, count, false));
            }
        }
        ShowReqs(reqs);

        // Craft always takes an amount. Dismantle takes one only for a stored item stacked above
        // 1.
        bool countable = tab == Recipes.Tab.Craft || tab == Recipes.Tab.Dismantle && entry.Item != null && entry.Item.m_stack > 1;
        amountRow.gameObject.SetActive(countable);
        if (countable)
            amountField.SetTextWithoutNotify(Craft.Amount.ToString());
        shownBatch = Craft.BatchHeld;
        craftLabel.text = tab == Recipes.Tab.Craft ? Plugin.T("Создать", "Craft") + (Craft.Now > 1 ? " ×" + Craft.Now : "")
            : tab == Recipes.Tab.Upgrade ? Plugin.T("Улучшить", "Upgrade")
            : Plugin.T("Разобрать", "Dismantle") + (Craft.Amount > 1 ? " ×" + Craft.Amount : "");

        // the one accessibility test for both cases.
        bool can = tab == Recipes.Tab.Dismantle ? Dismantle.Allowed(entry.Item, entry.Recipe) : Craft.Can(entry, tab == Recipes.Tab.Craft ? Craft.Now : 1, out _);
        // While a craft runs, the button stays clickable even if the test fails.
        craft.interactable = can || Craft.InProgress;
        Lit(craft, can, "button_normal", "button_selected");
        craftLabel.color = can ? Gold : Muted;
        UpdateProgress();
    }

    private static void UpdateProgress()
    {
        // The bar only replaces the button when the game is crafting this very recipe, and never
        // on the dismantle tab.
        bool busy = selected != null && Recipes.Current != Recipes.Tab.Dismantle && Craft.InProgress && inv.m_craftRecipe == selected.Recipe;
        progress.gameObject.SetActive(busy);
        craft.gameObject.SetActive(selected != null && !busy);
        if (!busy)
            return;
        // the game fills the bar with the same duration figure and the same progress.
        float total = Craft.Duration(inv, inv.m_craftRecipe, inv.m_craftUpgradeItem, inv.m_multiCrafting ? inv.m_multiCraftAmount : 1);
        // A timer of 1.5 over a 3-second total fills half the bar. A zero total shows it empty
        // rather than dividing by zero.
        float p = total > 0f ? Mathf.Clamp01(inv.m_craftTimer / total) : 0f;
        RectTransform fill = progressBar.rectTransform;
        float bar = progress.rect.width - 8f;
        // There is a 4-unit inset on each side. With a 208-wide frame and p 0.5, the fill's edge
        // is at 4 + 200 × 0.5 = 104.
        fill.offsetMax = new Vector2(4f + bar * p, -4f);
        progressText.text = Localization.instance.Localize("$inventory_craftingprog") + (inv.m_multiCrafting ? " ×" + inv.m_multiCraftAmount : "");
    }

    private static void SetTab(Recipes.Tab tab)
    {
        // A request for a hidden tab is ignored, and the current state is left as it was.
        if (!TabShown(tab))
            return;
        Recipes.Tab prev = Recipes.Current;
        // entering the dismantle tab turns its only-available filter on.
        if (tab == Recipes.Tab.Dismantle && prev != tab)
            Recipes.DismantleOnlyAvailable = true;
        Recipes.Current = tab;
        scrollToTop = true;
        // Any tab change drops the selection and resets the amount. Refill then picks the first
        // entry again.
        selected = null;
        Craft.Amount = 1;
        // the Vnei page opens with its tab; leaving the tab again closes it.
        bool leftVnei = prev == Recipes.Tab.Vnei && tab != prev;
        if (tab == Recipes.Tab.Vnei)
            Vnei.Show(vneiArea);
        else if (leftVnei)
            Vnei.Hide();
        ShowPages();
        // entering the Vnei tab refilters its list with its own sort.
        if (tab == Recipes.Tab.Vnei && prev != tab)
            Vnei.Refilter(VneiOurs, Recipes.Category, Plugin.VneiSort.Value);
        // with a native tab visible the game's own rebuild runs (and if the game already displays that tab, the
        // right one already); the other two only switch the piece panel and rebuild their list.
        if (tab == Recipes.Tab.Craft && (leftVnei || !inv.InCraftTab()))
            try { inv.OnTabCraftPressed(); } catch (Exception e) { Plugin.Warn("craft tab: " + e.Message); }
        else if (tab == Recipes.Tab.Upgrade && (leftVnei || inv.InCraftTab()))
            try { inv.OnTabUpgradePressed(); } catch (Exception e) { Plugin.Warn("upgrade tab: " + e.Message); }
        else
            Rebuild();
        RefreshTabs();
    }

    /// <summary>Shows the selected item in the Vnei, switching to its tab when it is attached.</summary>
    private static void OpenInVnei()
    {
        if (selected == null)
            return;
        string prefab = selected.Prefab;
        if (Vnei.Attached)
            SetTab(Recipes.Tab.Vnei);
        if (!Vnei.ShowItem(prefab))
            Player.m_localPlayer?.Message(MessageHud.MessageType.Center, Plugin.T("VNEI не знает этот предмет", "VNEI does not know this item"));
    }

    private static void RefreshTabs()
    {
        for (int i = 0; i < tabs.Length; i++)
        {
            bool shown = TabShown((Recipes.Tab)i);
            if (tabs[i].gameObject.activeSelf != shown)
                tabs[i].gameObject.SetActive(shown);
            bool on = Recipes.Current == (Recipes.Tab)i;
            Lit(tabs[i], on, "tab_normal", "tab_selected");
            var ss = tabs[i].spriteState;
            // If the skin lacks the hover art, the tab's current sprite stands in, so hovering
            // changes nothing.
            ss.highlightedSprite = Skin.Get(on ? "tab_selected" : "tab_hover") ?? tabs[i].image.sprite;
            tabs[i].spriteState = ss;
        }
        // the native tabs can be clicked only while the game's own tab buttons are shown.
        tabs[0].interactable = inv.m_tabCraft == null || inv.m_tabCraft.gameObject.activeSelf;
        tabs[1].interactable = inv.m_tabUpgrade == null || inv.m_tabUpgrade.gameObject.activeSelf;
    }

    private static void RefreshCategories()
    {
        foreach (var (button, id) in categoryButtons)
        {
            bool on = Recipes.Category == id;
            if (Skin.Present) // the square slot, not the bordered tab: the category's own art sits inside it
            {
                var colors = button.colors;
                // A category that is not selected gets a fully transparent tint, which hides the
                // slot frame while its art stays on top.
                colors.normalColor = colors.selectedColor = on ? Color.white : new Color(1f, 1f, 1f, 0f);
                button.colors = colors;
            }
            else
                Lit(button, on, "utility_normal", "utility_selected");
            Glow(button, on);
            // The count comes from the Vnei on that tab and from the recipe list elsewhere.
            Tooltip(button, Categories.Find(id).Name + " (" + (Recipes.Current == Recipes.Tab.Vnei ? Vnei.CountIn(id) : Recipes.CountIn(id)) + ")");
        }
    }

    private static void RefreshToolbar()
    {
        Lit(viewGrid, !Plugin.ListView.Value, "utility_normal", "utility_selected");
        Lit(viewList, Plugin.ListView.Value, "utility_normal", "utility_selected");
        // the mark when the skin has one; the framed slot itself, coloured, otherwise.
        availableMark.enabled = availableMark.sprite != null && Recipes.OnlyAvailable;
        if (availableMark.sprite == null)
            available.image.color = Recipes.OnlyAvailable ? new Color(1f, 0.62f, 0.2f) : new Color(0f, 0f, 0f, 0.5f);
        Lit(favourites, Plugin.FavouritesOnly.Value, "utility_normal", "utility_selected");
        sortLabel.text = Sorting.Name(Plugin.Sort.Value);
    }

    /// <summary>The game's own rebuild ran - adopt the tab it landed on, and redraw.</summary>
    internal static void OnGameList()
    {
        // Rebuilds from the game are ignored while the game's inventory panel is not on screen.
        if (!Ready || inv == null || !inv.gameObject.activeInHierarchy)
            return;
        // on the native tabs the game's own tab is followed
        if (Recipes.Current != Recipes.Tab.Dismantle && Recipes.Current != Recipes.Tab.Vnei)
            Recipes.Current = inv.InCraftTab() ? Recipes.Tab.Craft : Recipes.Tab.Upgrade;
        Rebuild();
        RefreshTabs();
        ShowStation();
    }

    /// <summary>Gathers the recipes, then refills the page and the categories.</summary>
    internal static void Rebuild()
    {
        if (!Ready)
            return;
        Recipes.Gather();
        Refill();
        RefreshCategories();
    }

    private static void Refill()
    {
        // the selected entry is re-found by recipe AND source item; failing that, the same recipe at the same
        // slot, then the same recipe anywhere.
        Recipes.Filter();
        if (selected != null)
            selected = Recipes.Shown.FirstOrDefault(x => x.Same(selected))
                ?? Recipes.Shown.FirstOrDefault(x => x.Recipe == selected.Recipe && (selected.Item == null || x.Item != null && x.Item.m_gridPos == selected.Item.m_gridPos))
                ?? Recipes.Shown.FirstOrDefault(x => x.Recipe == selected.Recipe);
        // With an empty list the selection stays null, and the card hides its contents.
        if (selected == null && Recipes.Shown.Count > 0)
            selected = Recipes.Shown[0];
        // the game's own selection follows. Not dismantle.
        if (selected != null && Recipes.Current != Recipes.Tab.Dismantle)
        {
            // The game's index is only used if the game lists the same recipe with the same item.
            // Otherwise its selection is left alone.
            int idx = inv.m_availableRecipes.FindIndex(p => p.Recipe == selected.Recipe && p.ItemData == selected.Item);
            if (idx >= 0 && (inv.m_selectedRecipe.Recipe != selected.Recipe || inv.m_selectedRecipe.ItemData != selected.Item))
                try { inv.SetRecipe(idx, false); } catch { }
        }
        if (selected != null)
            Craft.Amount = Mathf.Min(Craft.Amount, Recipes.Current == Recipes.Tab.Dismantle && selected.Item != null ? Mathf.Max(1, selected.Item.m_stack) : Craft.MaxAmount);
        Fill();
        RefreshCard();
        RefreshToolbar();
    }

    /// <summary>The game refilled its own list (something was crafted) - rebuild there too.</summary>
    internal static void Refresh()
    {
        if (!Ready)
            return;
        try
        {
            // The layout comes first so the refill and the tab check below work on the current
            // sizes.
            Layout();
            Refill();
            LeaveHiddenTab();
        }
        catch (Exception e)
        {
            Plugin.Warn("refresh: " + e.Message);
        }
    }

    // ================================================================================================
    // Open / close
    // ================================================================================================

    internal static void OnHide()
    {
        Preview.Clear();
        // Clearing this makes the next RefreshCard treat its entry as new and scroll to the top.
        shownEntry = null; // the next opening's own item starts from the top, not where the viewer was
        if (sortPopup != null)
        {
            UnityEngine.Object.Destroy(sortPopup.gameObject);
            sortPopup = null;
        }
    }

    // ================================================================================================
    // Grid columns: Ctrl + mouse wheel over the grid
    // ================================================================================================

    /// <summary>Ctrl held in grid view: the wheel over the grid changes its columns, not its scroll.</summary>
    private static bool WheelSetsColumns => !Plugin.ListView.Value
        && (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl));

    private static void ColumnsByWheel()
    {
        if (gridArea == null || !gridArea.gameObject.activeInHierarchy)
            return;
        if (!WheelSetsColumns)
            return; // list view, or no modifier: the page's own scrolling
        float scroll = Input.mouseScrollDelta.y;
        if (Mathf.Abs(scroll) < 0.01f)
            return;
        if (rootCanvas == null)
            rootCanvas = root.GetComponentInParent<Canvas>();
        // A screen-space overlay canvas is tested without a camera. Any other mode uses the
        // canvas's camera.
        Camera cam = rootCanvas != null && rootCanvas.renderMode != RenderMode.ScreenSpaceOverlay ? rootCanvas.worldCamera : null;
        if (!RectTransformUtility.RectangleContainsScreenPoint(gridArea, Input.mousePosition, cam))
            return; // over the sort popup open above (or anything else of the window's own), the wheel is theirs
        // Wheel up means fewer, larger columns, kept between 3 and 8. At 8, wheeling down changes
        // nothing.
        int next = Mathf.Clamp(Plugin.Columns.Value + (scroll > 0f ? -1 : 1), 3, 8);
        if (next != Plugin.Columns.Value)
        {
            Plugin.Columns.Value = next;
            // A column change keeps the current scroll position instead of jumping to the top.
            scrollToTop = false;
        }
    }

    /// <summary>
    /// Whether anything in the window has the keyboard.
    /// </summary>
    internal static bool Typing => Ready && root.gameObject.activeInHierarchy && ((search != null && search.isFocused) || (amountField != null && amountField.isFocused));

    // ================================================================================================
    // The strip, folded - so the window may also run over the rest of the screen
    // ================================================================================================

    /// <summary>
    /// The strip's bottom edge in the given space's units; false when there is no strip.
    /// </summary>
    private static bool StripBottom(RectTransform space, out float y)
    {
        y = 0f;
        var panel = inv != null ? inv.m_infoPanel as RectTransform : null;
        if (panel == null || !panel.gameObject.activeInHierarchy)
            return false;
        // If the panel has no "Bkg" child, the panel's own rect is measured.
        RectTransform box = panel.Find("Bkg") as RectTransform ?? panel;
        // The bottom-centre point is taken to world space, then into the caller's space, so the
        // result can be compared with that space's rect.
        Vector3 a = box.TransformPoint(new Vector3(box.rect.center.x, box.rect.yMin));
        y = space.InverseTransformPoint(a).y;
        return true;
    }

    /// <summary>
    /// The bar is never shorter than 26 units, however small S makes it.
    /// </summary>
    private static float FoldHeight => Mathf.Max(26f, S(36f));

    private static void BuildFoldBar()
    {
        // a bar on the toolbar's own background with the arrow at its right end, above the frame's top edge.
        foldBar = Rect(root, "strip bar");
        foldBar.anchorMin = new Vector2(0f, 1f);
        foldBar.anchorMax = new Vector2(1f, 1f);
        foldBar.sizeDelta = new Vector2(-2 * S(40), FoldHeight);
        Skin.Panel(foldBar.gameObject, "toolbar", new Color(0.09f, 0.065f, 0.045f, 0.96f)).raycastTarget = true;
        var ink = Rect(foldBar, "ink").gameObject.AddComponent<Image>();
        Stretch(ink.rectTransform, 3f, 3f, 3f, 3f);
        ink.sprite = FlatSprite();
        ink.type = Image.Type.Sliced;
        ink.color = new Color(0.03f, 0.02f, 0.015f, 0.7f);
        ink.raycastTarget = false;
        // The dark inner fill is only drawn when the skin is not the game look.
        ink.enabled = !Skin.GameLook;
        foldName = Label(foldBar, "name", FontKind.Norse, 18, TextAlignmentOptions.MidlineLeft, UiLook.Tint("title", Title));
        Stretch(foldName.rectTransform, S(16f), 0f, FoldHeight + S(10f), 0f);
        var arrow = Utility(foldBar, "arrow", "chevron_down", FoldHeight - S(6f), S(18f));
        At((RectTransform)arrow.transform, new Vector2(1f, 0.5f), new Vector2(1f, 0.5f), -S(6f), 0f, FoldHeight - S(6f), FoldHeight - S(6f));
        foldIcon = (RectTransform)arrow.transform.Find("icon");
        arrow.onClick.AddListener(() =>
        {
            stripOpen = !stripOpen;
            Resize();
        });
        Tooltip(arrow, "Развернуть / свернуть полосу персонажа", "Unfold / fold the character's strip");
        foldBar.gameObject.SetActive(false);
    }

    /// <summary>
    /// The strip clears itself: while its own bottom would run into the window's, only the bar with its arrow
    /// shows; above, the game's own strip is back in the empty upper corner.
    /// </summary>
    private static void Fold()
    {
        if (foldBar == null)
            return;
        // Bottom 300, top 290 and a raise of 15 give 305 > 302, so the strip folds. There is 2
        // units of slack before it does.
        bool hide = StripBottom(frame, out float bottom) && frame.rect.yMax + wantRaise > bottom + 2f;
        // A folded strip still shows when the player has unfolded it with the arrow.
        ShowStrip(!hide || stripOpen);
        if (foldBar.gameObject.activeSelf != hide)
            foldBar.gameObject.SetActive(hide);
        if (!hide)
            return;
        // the bar hangs from the middle of the top edge
        var half = new Vector2(0.5f, 0f);
        var at = new Vector2(0f, 2f);
        if (foldBar.pivot != half) foldBar.pivot = half;
        if (foldBar.anchoredPosition != at) foldBar.anchoredPosition = at;
        // The arrow points up while the strip is unfolded.
        var turn = Quaternion.Euler(0f, 0f, stripOpen ? 180 : 0);
        if (foldIcon != null && foldIcon.localRotation != turn) foldIcon.localRotation = turn;
        string who = Player.m_localPlayer != null ? Player.m_localPlayer.GetPlayerName() : "";
        if (foldName.text != who) foldName.text = who;
    }

    /// <summary>Hides the game's strip through a canvas group, and gives it back when it was hidden here.</summary>
    private static void ShowStrip(bool visible)
    {
        var panel = inv != null ? inv.m_infoPanel as RectTransform : null;
        if (panel == null)
            return;
        if (!visible)
        {
            if (stripGroup == null)
                stripGroup = panel.GetComponent<CanvasGroup>() ?? panel.gameObject.AddComponent<CanvasGroup>();
            if (stripGroup.alpha != 0f)
                stripGroup.alpha = 0f;
            stripGroup.blocksRaycasts = false;
            stripGroup.interactable = false;
            // This marks the strip as hidden here, so only a hide done here is ever undone below.
            stripTouched = true;
            return;
        }
        // A strip that was never hidden here is left untouched, so its group is not overwritten.
        if (stripTouched && stripGroup != null)
        {
            stripGroup.alpha = 1f;
            stripGroup.blocksRaycasts = true;
            stripGroup.interactable = true;
            stripTouched = false;
        }
    }

    // ================================================================================================
    // The frame - eight grab strips: dragging one resizes the window
    // ================================================================================================

    private static void BuildEdges()
    {
        // The strips never shrink below 8 units thick, and the corners never below 16.
        float band = Mathf.Max(8f, S(10f));
        float corner = Mathf.Max(16f, S(22f));
        // The nine combinations of dx and dy minus the centre give four corners and four sides. dx
        // and dy are -1, 0 or 1 and give the direction each grab resizes.
        for (int dx = -1; dx <= 1; dx++)
            for (int dy = -1; dy <= 1; dy++)
            {
                if (dx == 0 && dy == 0)
                    continue;
                var grab = Rect(root, "edge " + dx + " " + dy);
                var side = new Vector2(dx > 0 ? 1f : 0f, dy > 0 ? 1f : 0f);
                // Corners are squares centred on the frame's corner point.
                if (dx != 0 && dy != 0)
                    At(grab, side, new Vector2(0.5f, 0.5f), 0f, 0f, corner, corner);
                else if (dx != 0)
                {
                    grab.anchorMin = new Vector2(side.x, 0f);
                    grab.anchorMax = new Vector2(side.x, 1f);
                    // Side strips stop half a corner short at each end, so they do not overlap the
                    // corner squares.
                    grab.offsetMin = new Vector2(-band / 2f, corner / 2f);
                    grab.offsetMax = new Vector2(band / 2f, -corner / 2f);
                }
                else
                {
                    grab.anchorMin = new Vector2(0f, side.y);
                    grab.anchorMax = new Vector2(1f, side.y);
                    grab.offsetMin = new Vector2(corner / 2f, -band / 2f);
                    grab.offsetMax = new Vector2(-corner / 2f, band / 2f);
                }
                var line = GrabLine(grab);
                if (dx != 0 && dy != 0)
                    At(line.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), 0f, 0f, S(8f), S(8f));
                else if (dx != 0)
                {
                    Stretch(line.rectTransform, 0f, 0f, 0f, 0f);
                    // Insetting each side by band/2 - 1 leaves a 2-unit line in the middle. A
                    // 10-unit band gets insets of 4.
                    line.rectTransform.offsetMin = new Vector2(band / 2f - 1f, 0f);
                    line.rectTransform.offsetMax = new Vector2(-(band / 2f - 1f), 0f);
                }
                else
                {
                    Stretch(line.rectTransform, 0f, 0f, 0f, 0f);
                    line.rectTransform.offsetMin = new Vector2(0f, band / 2f - 1f);
                    line.rectTransform.offsetMax = new Vector2(0f, -(band / 2f - 1f));
                }
                line.enabled = false;

                var edge = grab.gameObject.AddComponent<Edge>();
                edge.X = dx;
                edge.Y = dy;
                edge.Line = line;
                var tooltip = grab.gameObject.AddComponent<UITooltip>();
                tooltip.m_tooltipPrefab = TooltipPrefab();
                tooltip.m_text = Plugin.T("Тяните, чтобы изменить размер окна; двойной щелчок — размер по умолчанию", "Drag to resize the window; double click - the default size");
            }
    }
}
