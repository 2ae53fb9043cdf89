// Stand-in for the game's own InventoryGui: the inventory screen with its crafting panel, and crafting by its timer. Not the game's code.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class InventoryGui : MonoBehaviour
{
    public readonly record struct RecipeDataPair(Recipe Recipe, ItemDrop.ItemData ItemData, bool CanCraft);

    public static InventoryGui instance;

    public RectTransform m_crafting, m_infoPanel;
    public InventoryGrid m_playerGrid;
    public TMP_Text m_recipeName, m_recipeDecription, m_craftingStationName;
    public Image m_craftingStationIcon, m_recipeIcon;
    public Button m_craftButton, m_tabCraft, m_tabUpgrade, m_repairButton;
    public GameObject[] m_recipeRequirementList;
    public GuiBar m_craftProgressBar;
    public VariantDialog m_variantDialog;
    public EffectList m_craftItemEffects = new();
    public float m_craftDuration = 2f, m_multiCraftDuration = 4f, m_upgraderDuration = 2f, m_upgraderDurationPerLevel = 0.5f;
    public float m_craftDurationSkillMaxDecrease = 0.5f;

    public List<RecipeDataPair> m_availableRecipes = new();
    public RecipeDataPair m_selectedRecipe;
    public int m_selectedVariant;

    // The craft under way: the timer counts up from 0 while it runs, -1 when none does.
    public Recipe m_craftRecipe;
    public ItemDrop.ItemData m_craftUpgradeItem;
    public int m_craftVariant;
    public bool m_multiCrafting;
    public int m_multiCraftAmount = 5;
    public float m_craftTimer = -1f;

    private bool visible, craftTab = true;

    public static bool IsVisible() => instance != null && instance.visible;

    // Opens at the player's current station: an upgrader has only the upgrade tab.
    public void Show()
    {
        CraftingStation station = Player.m_localPlayer.GetCurrentCraftingStation();
        bool upgrader = station != null && station.m_upgrader;
        SetShown(true);
        craftTab = !upgrader;
        m_tabCraft.gameObject.SetActive(!upgrader);
        m_tabUpgrade.gameObject.SetActive(true);
        m_repairButton.gameObject.SetActive(station != null && station.m_canRepair);
        m_craftingStationIcon.enabled = station != null;
        m_craftingStationIcon.sprite = station != null ? station.m_icon : null;
        UpdateCraftingPanel();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Hide()
    {
        SetShown(false);
        m_craftTimer = -1f;
    }

    public bool InCraftTab() => craftTab;

    public void OnTabCraftPressed()
    {
        craftTab = true;
        UpdateCraftingPanel();
    }

    public void OnTabUpgradePressed()
    {
        craftTab = false;
        UpdateCraftingPanel();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnVariantSelected(int index) => m_selectedVariant = index;

    // The recipes of the tab: on the craft tab what the station (or the hands) makes, on the upgrade tab the held
    // items below their highest quality that have a recipe here (at an upgrader: one with its own resources).
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateCraftingPanel()
    {
        Player player = Player.m_localPlayer;
        CraftingStation station = player.GetCurrentCraftingStation();
        bool upgrader = station != null && station.m_upgrader;
        m_availableRecipes.Clear();
        if (craftTab)
        {
            foreach (Recipe recipe in ObjectDB.instance.m_recipes)
                if (recipe.m_enabled && recipe.m_item != null && Here(recipe, station))
                    m_availableRecipes.Add(new RecipeDataPair(recipe, null, CanCraft(player, station, recipe, 1)));
        }
        else
        {
            foreach (ItemDrop.ItemData item in player.GetInventory().GetAllItems())
            {
                Recipe recipe = item.m_quality < item.m_shared.m_maxQuality ? ObjectDB.instance.GetRecipe(item) : null;
                if (recipe != null && (upgrader ? System.Array.Exists(recipe.m_resources, r => r.m_upgraderResource) : Here(recipe, station)))
                    m_availableRecipes.Add(new RecipeDataPair(recipe, item, CanCraft(player, station, recipe, item.m_quality + 1)));
            }
        }
        m_availableRecipes.Sort((a, b) => a.Recipe.m_listSortWeight != b.Recipe.m_listSortWeight
            ? a.Recipe.m_listSortWeight.CompareTo(b.Recipe.m_listSortWeight)
            : string.CompareOrdinal(Name(a.Recipe), Name(b.Recipe)));

        Words(player, station);
        m_tabCraft.interactable = !craftTab;
        m_tabUpgrade.interactable = craftTab;
        m_repairButton.interactable = HaveRepairableItems();
        for (int i = 0; i < Mathf.Max(rows.Count, m_availableRecipes.Count); i++)
        {
            if (i == rows.Count) rows.Add(Row(i));
            rows[i].transform.parent.gameObject.SetActive(i < m_availableRecipes.Count);
            if (i >= m_availableRecipes.Count) continue;
            rows[i].text = Name(m_availableRecipes[i].Recipe);
            rows[i].color = m_availableRecipes[i].CanCraft ? Color.white : Color.gray;
        }
        int keep = m_availableRecipes.FindIndex(p => p.Recipe == m_selectedRecipe.Recipe && p.ItemData == m_selectedRecipe.ItemData);
        if (m_availableRecipes.Count > 0) SetRecipe(Mathf.Max(0, keep), false);
        else
        {
            m_selectedRecipe = default;
            ShowRecipe();
        }
    }

    /// <summary>
    /// The center argument is ignored in this stub; the game's SetRecipe uses it to scroll the
    /// recipe list so that the chosen row is in view.
    /// </summary>
    public void SetRecipe(int index, bool center)
    {
        if (m_availableRecipes[index].Recipe != m_selectedRecipe.Recipe) m_selectedVariant = 0;
        m_selectedRecipe = m_availableRecipes[index];
        ShowRecipe();
    }

    // Writes a requirement's icon, name and have/need into its cell; false when it needs nothing at that quality.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool SetupRequirement(Transform elementRoot, Piece.Requirement req, Player player, bool craft, int quality, int craftMultiplier)
    {
        int need = req.GetAmount(quality) * craftMultiplier;
        if (req.m_resItem == null || need <= 0) return false;
        ItemDrop.ItemData data = req.m_resItem.m_itemData;
        int have = player.GetInventory().CountItems(data.m_shared.m_name);
        elementRoot.Find("res_icon").GetComponent<Image>().sprite = data.GetIcon();
        elementRoot.Find("res_name").GetComponent<TMP_Text>().text = Localization.instance.Localize(data.m_shared.m_name);
        var amount = elementRoot.Find("res_amount").GetComponent<TMP_Text>();
        amount.text = have + "/" + need;
        amount.color = have >= need ? Color.white : Color.red;
        return true;
    }

    // At a station that repairs, any worn item that can be repaired.
    public bool HaveRepairableItems() => Repairable() != null;

    // Repairs one item a press.
    public void OnRepairPressed()
    {
        ItemDrop.ItemData item = Repairable();
        if (item == null) return;
        item.m_durability = item.GetMaxDurability(item.m_quality);
        Player.m_localPlayer.Message(MessageHud.MessageType.Center, "$msg_repaired: " + item.m_shared.m_name);
        m_repairButton.interactable = HaveRepairableItems();
    }

    private void Update()
    {
        if (visible && ZInput.GetButtonDown("Inventory"))
        {
            Hide();
            return;
        }
        m_craftProgressBar.gameObject.SetActive(m_craftTimer >= 0f);
        if (m_craftTimer < 0f) return;
        float duration = CraftDuration();
        m_craftTimer += Time.deltaTime;
        m_craftProgressBar.m_bar.sizeDelta = new Vector2(300f * Mathf.Clamp01(m_craftTimer / duration), 12f);
        if (m_craftTimer >= duration) DoCraft();
    }

    // The game's own craft button: one of the chosen recipe.
    private void OnCraftPressed()
    {
        if (m_selectedRecipe.Recipe == null || !m_selectedRecipe.CanCraft || m_craftTimer >= 0f) return;
        m_craftRecipe = m_selectedRecipe.Recipe;
        m_craftUpgradeItem = m_selectedRecipe.ItemData;
        m_craftVariant = m_selectedVariant;
        m_multiCrafting = false;
        m_craftTimer = 0f;
    }

    // Takes the resources, then adds the new items or raises the upgraded one.
    private void DoCraft()
    {
        Player player = Player.m_localPlayer;
        Inventory inventory = player.GetInventory();
        int amount = m_multiCrafting ? m_multiCraftAmount : 1;
        int quality = m_craftUpgradeItem == null ? 1 : m_craftUpgradeItem.m_quality + 1;
        m_craftTimer = -1f;
        if (m_craftUpgradeItem == null && inventory.AddItem(m_craftRecipe.m_item.gameObject.name, m_craftRecipe.m_amount * amount, 1,
                m_craftVariant, player.GetPlayerID(), player.GetPlayerName()) == null)
            player.Message(MessageHud.MessageType.Center, "$inventory_full");
        else
        {
            if (!player.CraftsFree) player.ConsumeResources(m_craftRecipe, quality, amount);
            if (m_craftUpgradeItem != null)
            {
                m_craftUpgradeItem.m_quality = quality;
                m_craftUpgradeItem.m_durability = m_craftUpgradeItem.GetMaxDurability(quality);
            }
        }
        UpdateCraftingPanel();
    }

    // The same sum as the plug-in's: an upgrader's time by the quality, else one or a batch, less the skill's share.
    private float CraftDuration()
    {
        Player player = Player.m_localPlayer;
        CraftingStation station = player.GetCurrentCraftingStation();
        float duration = station != null && station.m_upgrader
            ? m_upgraderDuration + (m_craftUpgradeItem == null ? 1 : m_craftUpgradeItem.m_quality + 1) * m_upgraderDurationPerLevel
            : m_multiCrafting && m_multiCraftAmount > 1 ? m_multiCraftDuration : m_craftDuration;
        if (station != null && station.m_craftingSkill != Skills.SkillType.None)
            duration *= 1f - player.GetSkillFactor(station.m_craftingSkill) * m_craftDurationSkillMaxDecrease;
        return duration;
    }

    private ItemDrop.ItemData Repairable()
    {
        Player player = Player.m_localPlayer;
        CraftingStation station = player.GetCurrentCraftingStation();
        if (station == null || !station.m_canRepair) return null;
        // In this stub any worn item that can be repaired counts at any station that repairs,
        // while the game also needs the item's recipe to be crafted or repaired at this very
        // station.
        return player.GetInventory().GetAllItems().Find(i => i.m_shared.m_useDurability && i.m_shared.m_canBeReparied
            && i.m_durability < i.GetMaxDurability(i.m_quality));
    }

    // In a world without the need for workbenches every recipe is made anywhere.
    private static bool NoWorkbench => ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoWorkbench);

    private static bool Here(Recipe recipe, CraftingStation station) =>
        recipe.m_craftingStation == null || NoWorkbench || station != null && recipe.m_craftingStation.m_name == station.m_name;

    private static bool CanCraft(Player player, CraftingStation station, Recipe recipe, int quality) =>
        player.HaveRequirements(recipe, false, quality, 1) && (player.NoCostCheat() || NoWorkbench || recipe.m_craftingStation == null
            || station != null && station.GetLevel() >= (station.m_upgrader ? 1 : recipe.GetRequiredStationLevel(quality)));

    private static string Name(Recipe recipe) => Localization.instance.Localize(recipe.m_item.m_itemData.m_shared.m_name);

    private void SetShown(bool shown)
    {
        visible = shown;
        group.alpha = shown ? 1f : 0f;
        group.blocksRaycasts = group.interactable = shown;
    }
}
