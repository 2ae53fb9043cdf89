// Stand-in for the game's own InventoryGui: the parts of its screen, built in Awake, and the labels it writes. Not the game's code.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public partial class InventoryGui
{
    private CanvasGroup group;
    private RectTransform recipeList;
    private TMP_Text stationLevelText, playerNameText, skillsText, trophiesText, tabCraftText, tabUpgradeText, craftText;
    private TMP_FontAsset sans;
    private readonly List<TMP_Text> rows = new();

    // The object sits under the canvas "GUI" when the component is added; the variant dialog goes beside it there.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        TMP_FontAsset serif = Font("Serif"), norse = Font("Norse");
        sans = Font("Sans");
        var self = (RectTransform)transform;
        self.anchorMin = Vector2.zero;
        self.anchorMax = Vector2.one;
        self.offsetMin = self.offsetMax = Vector2.zero;
        RectTransform root = Ui.Stretch(transform, "root");
        group = root.gameObject.AddComponent<CanvasGroup>();

        // the character strip along the top
        m_infoPanel = Ui.Part(root, "Info", new Vector2(-500f, 415f), new Vector2(600f, 170f));
        Ui.Picture(Ui.Part(m_infoPanel, "Darken", Vector2.zero, new Vector2(700f, 270f)), null).color = new Color(0f, 0f, 0f, 0.5f);
        // Each named sprite here is a new 4×4 texture that carries only the name, not the game's
        // artwork, so the screen built below has the game's layout but none of its art.
        Ui.Picture(Ui.Part(m_infoPanel, "Bkg", Vector2.zero, new Vector2(600f, 170f)), "strip_bkg");
        Ui.Picture(Ui.Part(m_infoPanel, "selected_frame", Vector2.zero, new Vector2(606f, 176f)), "selected_frame");
        playerNameText = Ui.Text(Ui.Part(m_infoPanel, "name", new Vector2(0f, 50f), new Vector2(560f, 36f)), norse, 24f);
        skillsText = Ui.Text(Ui.Part(m_infoPanel, "skills", new Vector2(-150f, -30f), new Vector2(260f, 30f)), sans, 16f);
        trophiesText = Ui.Text(Ui.Part(m_infoPanel, "trophies", new Vector2(150f, -30f), new Vector2(260f, 30f)), sans, 16f);

        // the crafting frame below it: its top at y = 300
        m_crafting = Ui.Part(root, "Crafting", new Vector2(-500f, -50f), new Vector2(640f, 700f));
        Ui.Picture(Ui.Part(m_crafting, "Darken", Vector2.zero, new Vector2(740f, 800f)), null).color = new Color(0f, 0f, 0f, 0.5f);
        Ui.Picture(Ui.Stretch(m_crafting, "Bkg"), "crafting_bkg");
        Ui.Picture(Ui.Part(m_crafting, "BraidLineHorisontalMedium", new Vector2(0f, 275f), new Vector2(600f, 12f)), "braid");
        m_tabCraft = Labelled(m_crafting, "TabCraft", new Vector2(-220f, 315f), new Vector2(150f, 44f), "tab", OnTabCraftPressed, out tabCraftText);
        m_tabUpgrade = Labelled(m_crafting, "TabUpgrade", new Vector2(-60f, 315f), new Vector2(150f, 44f), "tab", OnTabUpgradePressed, out tabUpgradeText);
        m_repairButton = Ui.Button(Ui.Part(m_crafting, "RepairButton", new Vector2(270f, 315f), new Vector2(56f, 56f)), "button", OnRepairPressed);
        Ui.Picture(Ui.Part(m_repairButton.transform, "Icon", Vector2.zero, new Vector2(44f, 44f)), "repair2");
        m_craftingStationIcon = Ui.Picture(Ui.Part(m_crafting, "StationIcon", new Vector2(260f, 230f), new Vector2(64f, 64f)), null);
        stationLevelText = Ui.Text(Ui.Part(m_craftingStationIcon.transform, "Level", new Vector2(0f, -42f), new Vector2(120f, 20f)), sans, 14f);
        m_craftingStationName = Ui.Text(Ui.Part(m_crafting, "StationName", new Vector2(90f, 235f), new Vector2(260f, 30f)), norse, 20f);
        recipeList = Ui.Part(m_crafting, "RecipeList", new Vector2(-165f, -50f), new Vector2(290f, 580f));
        m_recipeIcon = Ui.Picture(Ui.Part(m_crafting, "RecipeIcon", new Vector2(30f, 180f), new Vector2(64f, 64f)), null);
        m_recipeName = Ui.Text(Ui.Part(m_crafting, "RecipeName", new Vector2(175f, 180f), new Vector2(210f, 32f)), serif, 22f);
        RectTransform description = Ui.Part(m_crafting, "Decription", new Vector2(155f, 25f), new Vector2(300f, 240f));
        Ui.Picture(description, "panel_inset");
        m_recipeDecription = Ui.Text(Ui.Stretch(description, "Text"), sans, 14f);
        RectTransform requirements = Ui.Part(m_crafting, "Requirements", new Vector2(155f, -160f), new Vector2(300f, 100f));
        m_recipeRequirementList = new GameObject[4];
        for (int i = 0; i < m_recipeRequirementList.Length; i++)
        {
            RectTransform cell = Ui.Part(requirements, "res " + i, new Vector2(-112.5f + i * 75f, 0f), new Vector2(70f, 100f));
            Ui.Picture(Ui.Part(cell, "res_icon", new Vector2(0f, 18f), new Vector2(48f, 48f)), null);
            Ui.Text(Ui.Part(cell, "res_name", new Vector2(0f, -22f), new Vector2(70f, 18f)), sans, 11f);
            Ui.Text(Ui.Part(cell, "res_amount", new Vector2(0f, -40f), new Vector2(70f, 18f)), sans, 14f);
            m_recipeRequirementList[i] = cell.gameObject;
        }
        RectTransform column = Ui.Part(m_crafting, "CraftColumn", new Vector2(155f, -255f), new Vector2(300f, 70f));
        m_craftButton = Labelled(column, "CraftButton", Vector2.zero, new Vector2(220f, 50f), "button", OnCraftPressed, out craftText);
        m_craftButton.gameObject.AddComponent<ButtonSfx>();
        RectTransform bar = Ui.Part(m_crafting, "ProgressBar", new Vector2(155f, -315f), new Vector2(300f, 16f));
        Ui.Picture(bar, null).color = new Color(0f, 0f, 0f, 0.6f);
        m_craftProgressBar = bar.gameObject.AddComponent<GuiBar>();
        m_craftProgressBar.m_bar = Ui.Part(bar, "bar", new Vector2(-150f, 0f), new Vector2(0f, 12f));
        m_craftProgressBar.m_bar.pivot = new Vector2(0f, 0.5f);
        Ui.Picture(m_craftProgressBar.m_bar, "progress");
        bar.gameObject.SetActive(false);

        // the player's grid, and the templates its slots and tooltips are made from
        m_playerGrid = Ui.Part(root, "Player", new Vector2(400f, -250f), new Vector2(640f, 320f)).gameObject.AddComponent<InventoryGrid>();
        RectTransform templates = Ui.Part(transform, "templates", Vector2.zero, Vector2.zero);
        templates.gameObject.SetActive(false);
        RectTransform tooltip = Ui.Part(templates, "tooltip", Vector2.zero, new Vector2(300f, 80f));
        Ui.Picture(tooltip, "tooltip");
        Ui.Text(Ui.Stretch(tooltip, "Text"), sans, 14f);
        RectTransform slot = Ui.Part(templates, "slot", Vector2.zero, new Vector2(70f, 70f));
        Ui.Picture(slot, "slot");
        slot.gameObject.AddComponent<UITooltip>().m_tooltipPrefab = tooltip.gameObject;
        Ui.Picture(Ui.Part(slot, "selected", Vector2.zero, new Vector2(74f, 74f)), "slot_selected");
        m_playerGrid.m_elementPrefab = slot.gameObject;

        RectTransform dialog = Ui.Part(transform.parent, "VariantDialog", Vector2.zero, new Vector2(600f, 120f));
        Ui.Picture(dialog, "dialog");
        m_variantDialog = dialog.gameObject.AddComponent<VariantDialog>();
        dialog.gameObject.SetActive(false);
        SetShown(false);
    }

    // The labels that follow the language, the player and the station.
    private void Words(Player player, CraftingStation station)
    {
        var localization = Localization.instance;
        playerNameText.text = player.GetPlayerName();
        skillsText.text = localization.Localize("$inventory_skills");
        trophiesText.text = localization.Localize("$inventory_trophies");
        tabCraftText.text = localization.Localize("$inventory_craft");
        tabUpgradeText.text = localization.Localize("$inventory_upgrade");
        craftText.text = localization.Localize(craftTab ? "$inventory_craft" : "$inventory_upgrade");
        m_craftingStationName.text = station != null ? localization.Localize(station.m_name) : "";
        stationLevelText.text = station != null ? localization.Localize("$inventory_level") + " " + station.GetLevel() : "";
    }

    // The chosen recipe's name, icon, stats and requirements, and whether it can be made.
    private void ShowRecipe()
    {
        Recipe recipe = m_selectedRecipe.Recipe;
        Player player = Player.m_localPlayer;
        ItemDrop.ItemData data = m_selectedRecipe.ItemData ?? (recipe != null ? recipe.m_item.m_itemData : null);
        int quality = m_selectedRecipe.ItemData != null ? m_selectedRecipe.ItemData.m_quality + 1 : 1;
        m_recipeName.text = recipe != null ? Name(recipe) + (recipe.m_amount > 1 ? " x" + recipe.m_amount : "") : "";
        m_recipeDecription.text = recipe != null
            ? Localization.instance.Localize(ItemDrop.ItemData.GetTooltip(data, quality, true, Game.m_worldLevel)) : "";
        m_recipeIcon.enabled = recipe != null;
        m_recipeIcon.sprite = recipe != null ? data.GetIcon() : null;
        int used = 0;
        if (recipe != null)
            foreach (Piece.Requirement req in Player.Counted(recipe, player.GetCurrentCraftingStation()))
                if (used < m_recipeRequirementList.Length
                    && SetupRequirement(m_recipeRequirementList[used].transform, req, player, true, quality, 1)) used++;
        for (int i = 0; i < m_recipeRequirementList.Length; i++) m_recipeRequirementList[i].SetActive(i < used);
        m_craftButton.interactable = m_selectedRecipe.CanCraft;
    }

    // A row of the game's own recipe list; a click chooses its recipe.
    private TMP_Text Row(int index)
    {
        RectTransform row = Ui.Part(recipeList, "recipe", new Vector2(0f, 276f - index * 28f), new Vector2(280f, 26f));
        Ui.Button(row, null, () => SetRecipe(index, false)).GetComponent<Image>().color = Color.clear;
        return Ui.Text(Ui.Stretch(row, "Text"), sans, 16f);
    }

    private Button Labelled(Transform parent, string name, Vector2 position, Vector2 size, string sprite, UnityAction click, out TMP_Text label)
    {
        RectTransform rt = Ui.Part(parent, name, position, size);
        Button button = Ui.Button(rt, sprite, click);
        label = Ui.Text(Ui.Stretch(rt, "Text"), sans, 18f);
        return button;
    }

    /// <summary>
    /// Each font is a TMP_FontAsset made empty by CreateInstance, holding only its name and no
    /// atlas or glyphs, so the labels built with it have nothing to draw with, unlike the game's
    /// own fonts.
    /// </summary>
    private static TMP_FontAsset Font(string name)
    {
        var font = ScriptableObject.CreateInstance<TMP_FontAsset>();
        font.name = name;
        return font;
    }
}
