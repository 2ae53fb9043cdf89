/*
 * Crafts through InventoryGui's own craft fields and timer, so the game completes each craft. Now
 * picks the count from Amount and the batch button. Can checks quality, station, level, resources
 * and inventory room in that order and sets a localized reason. Start calls Can, writes the
 * recipe, upgrade item, variant and multi-craft amount, then sets the timer to zero. A timer at
 * zero or above means a craft is running, which blocks Start, and Cancel sets it back to -1.
 */
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace CraftMenu;

/// <summary>Crafting via the game's own methods.</summary>
internal static class Craft
{
    /// <summary>How many to craft (one field for all recipes).</summary>
    internal static int Amount = 1;
    internal const int MaxAmount = 99;

    /// <summary>The batch size; 5 until read from the game.</summary>
    private static int batch = -1;
    /// <summary>
    /// Any value up to zero, including the unread -1, gives 5.
    /// </summary>
    internal static int Batch => batch <= 0 ? 5 : batch;

    /// <summary>The batch size: the game's multi-craft amount, at least 2.</summary>
    internal static void ReadBatch(InventoryGui inv)
    {
        // Reads only once: after the first call with a gui, batch is at least 2 and no longer
        // negative, so later calls are ignored.
        if (batch < 0 && inv != null)
            batch = Mathf.Max(2, inv.m_multiCraftAmount);
    }

    internal static bool BatchHeld =>
        ZInput.GetButton("AltPlace") || ZInput.GetButton("JoyLStick");

    /// <summary>
    /// A typed amount above 1 always wins; only at 1 does holding the batch button switch to Batch.
    /// Example: Amount 1 with AltPlace held and Batch 5 gives 5, while Amount 3 gives 3 either way.
    /// </summary>
    internal static int Now => Amount > 1 || !BatchHeld ? Amount : Batch;

    internal static bool InProgress =>
        InventoryGui.instance != null && InventoryGui.instance.m_craftTimer >= 0f;

    /// <summary>How long it takes: with the game's bonuses.</summary>
    internal static float Duration(InventoryGui inv, Recipe recipe,
        ItemDrop.ItemData upgrade, int amount)
    {
        CraftingStation station =
            Player.m_localPlayer.GetCurrentCraftingStation();
        bool upgrading = station != null && station.m_upgrader;
        int to = upgrade == null ? 1 : upgrade.m_quality + 1;
        // An upgrader station ignores amount and scales with target quality, where to is the
        // upgrade item's quality plus one, or 1 with no upgrade item.
        float d = upgrading
            ? inv.m_upgraderDuration + to * inv.m_upgraderDurationPerLevel
            : amount > 1 ? inv.m_multiCraftDuration : inv.m_craftDuration;
        // Skill shortens the time by up to the gui's max decrease; with duration 2, skill factor
        // 0.5 and max decrease 0.5, the result is 2 × (1 − 0.25) = 1.5.
        if (station != null && station.m_craftingSkill != Skills.SkillType.None)
            d *= 1f - Player.m_localPlayer.GetSkillFactor(station.m_craftingSkill)
                * inv.m_craftDurationSkillMaxDecrease;
        return d;
    }

    /// <summary>Checking the cost for a number of pieces.</summary>
    internal static bool Can(Recipes.Entry e, int amount, out string why)
    {
        // why stays empty when the entry, gui or player is missing, so Start shows no message in
        // that case.
        why = "";
        InventoryGui inv = InventoryGui.instance;
        Player p = Player.m_localPlayer;
        if (e == null || inv == null || p == null) return false;

        CraftingStation station = p.GetCurrentCraftingStation();
        bool upgrading = station != null && station.m_upgrader;
        int to = e.Item == null ? 1 : e.Item.m_quality + 1;

        bool free = p.NoCostCheat();
        // The no-cost cheat or the NoWorkbench world key drops the station checks; only the cheat
        // also drops the resource check.
        bool noStations = free || ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoWorkbench);

        if (to > e.Shared.m_maxQuality && !upgrading)
        {
            why = Localization.instance.Localize("$inventory_maxquality");
            return false;
        }

        if (!free)
        {
            CraftingStation need = e.Recipe.GetRequiredStation(to);
            if (need != null && !noStations
                && (station == null || !station.CheckUsable(p, false)))
            {
                why = Localization.instance.Localize("$msg_missingstation");
                return false;
            }

            // An upgrader only needs level 1; elsewhere the level comes from the recipe for the
            // target quality.
            int level = upgrading ? 1 : e.Recipe.GetRequiredStationLevel(to);
            if (need != null && !noStations)
            {
                if (station == null || station.GetLevel(true) < level)
                {
                    why = Localization.instance.Localize("$msg_missingstation");
                    return false;
                }
            }

            if (!p.HaveRequirements(e.Recipe, false, to, amount))
            {
                why = Localization.instance.Localize("$msg_missingrequirement");
                return false;
            }
        }

        if (e.Item == null)
        {
            // Room is needed for the whole output, so a recipe making 20 per craft at amount 3
            // needs space for 60. Upgrades skip this check.
            int required = e.Recipe.m_amount * amount;
            if (!p.GetInventory().CanAddItem(
                    e.Recipe.m_item.gameObject, required))
            {
                why = Localization.instance.Localize("$inventory_full");
                return false;
            }
        }

        return true;
    }

    /// <summary>Starting: the game's craft timer does the rest.</summary>
    internal static void Start(Recipes.Entry e, int amount)
    {
        InventoryGui inv = InventoryGui.instance;
        Player p = Player.m_localPlayer;
        if (e == null || inv == null || p == null || InProgress) return;

        amount = Mathf.Clamp(amount, 1, MaxAmount);
        if (e.Item != null) amount = 1; // Upgrading is always one.

        if (!Can(e, amount, out string why))
        {
            if (why.Length > 0)
                p.Message(MessageHud.MessageType.Center, why);
            return;
        }

        // These game fields describe the craft the timer will complete; m_craftVariant copies the
        // variant picked in the dialog that ChooseVariant opens.
        inv.m_craftRecipe = e.Recipe;
        inv.m_craftUpgradeItem = e.Item;
        inv.m_craftVariant = inv.m_selectedVariant;
        inv.m_multiCrafting = e.Item == null && amount > 1;
        if (inv.m_multiCrafting)
            inv.m_multiCraftAmount = amount;

        CraftingStation station = p.GetCurrentCraftingStation();
        if (e.Item != null && station is { m_upgrader: true })
        {
            int recovers = 0;
            foreach (Piece.Requirement r in e.Recipe.m_resources)
                if (r.m_recover) recovers++;
            // An upgrade needs one empty slot for each resource marked to recover, plus one, so
            // two such resources need three free slots.
            if (recovers + 1 > p.GetInventory().GetEmptySlots())
            {
                p.Message(MessageHud.MessageType.Center, "$inventory_needspace");
                return;
            }
        }

        // Setting the timer to zero starts the craft and makes InProgress true.
        inv.m_craftTimer = 0f;
        if (e.Recipe.m_craftingStation != null)
        {
            if (station != null)
                station.m_craftItemEffects.Create(p.transform.position,
                    Quaternion.identity, null);
        }
        else
            inv.m_craftItemEffects.Create(p.transform.position,
                Quaternion.identity, null);
    }

    internal static void Cancel()
    {
        InventoryGui inv = InventoryGui.instance;
        if (inv != null && inv.m_craftTimer >= 0f) inv.m_craftTimer = -1f;
    }

    /// <summary>Changing a model or a colour.</summary>
    internal static void ChooseVariant(Recipes.Entry e)
    {
        InventoryGui inv = InventoryGui.instance;
        if (e == null || inv == null || inv.m_variantDialog == null) return;
        inv.m_variantDialog.Setup(e.Recipe.m_item.m_itemData);
    }
}
