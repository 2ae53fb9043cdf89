using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace CraftMenu;

/// <summary>Taking crafted items apart: resources back.</summary>
internal static class Dismantle
{
    /// <summary>Is there a recipe that gives anything back.</summary>
    internal static bool Possible(ItemDrop.ItemData item, out Recipe recipe)
    {
        // The recipe is set as soon as it is found, so it can be non-null even when this returns
        // false.
        recipe = null;
        if (item == null || ObjectDB.instance == null) return false;
        recipe = ObjectDB.instance.GetRecipe(item);
        if (recipe == null || recipe.m_resources == null
            || recipe.m_resources.Length == 0) return false;
        // At a low percentage every amount for the held stack may floor to 0, and then the item
        // counts as not dismantlable.
        return Returns(item, recipe, item.m_stack).Count > 0;
    }

    /// <summary>Only what you can build here.</summary>
    internal static bool Allowed(ItemDrop.ItemData item, Recipe recipe)
    {
        Player p = Player.m_localPlayer;
        if (p == null || recipe == null) return false;
        if (p.NoCostCheat()) return true;
        // Uses the item's current quality, not quality + 1 as crafting does.
        CraftingStation need = recipe.GetRequiredStation(item.m_quality);
        if (need == null) return true;
        CraftingStation at = p.GetCurrentCraftingStation();
        // The station is matched by name, not by reference.
        return at != null && at.m_name == need.m_name
            && at.GetLevel(true) >= recipe.GetRequiredStationLevel(item.m_quality)
            && at.CheckUsable(p, false);
    }

    /// <summary>What comes back for a number of items: the resources
    ///         spent up to this quality, scaled by the configured share.</summary>
    internal static List<(ItemDrop drop, int amount)> Returns(
        ItemDrop.ItemData item, Recipe recipe, int count)
    {
        List<(ItemDrop, int)> result = new();
        // The percentage is clamped to 0–100; at 0 nothing comes back.
        float share = Mathf.Clamp(Plugin.DismantlePercent.Value, 0, 100) / 100f;
        foreach (Piece.Requirement r in recipe.m_resources)
        {
            if (r.m_resItem == null) continue;
            int full = 0;
            // Adds up the amounts for qualities 1 through the item's quality; a quality of 0
            // counts as 1.
            for (int q = 1; q <= Mathf.Max(1, item.m_quality); q++)
                if (!r.m_upgraderResource
                    || (q > 1 && q > item.m_shared.m_maxQuality))
                    full += r.GetAmount(q);
            // Floors per craft, then multiplies by the items and divides by what one craft makes.
            // Example: 5 spent at 50% gives 2 per craft, so 3 items of a recipe that makes one give
            // 6, not 7; 8 spent on 20 arrows gives 4 for 20 arrows and 2 for 10.
            int n = Mathf.FloorToInt(full * share) * count / Mathf.Max(1, recipe.m_amount);
            if (n > 0) result.Add((r.m_resItem, n));
        }
        return result;
    }

    /// <summary>Taking the items apart and giving the resources back.</summary>
    internal static void Run(Recipes.Entry e, int count)
    {
        Player p = Player.m_localPlayer;
        if (e == null || e.Item == null || p == null
            || !Plugin.DismantleTab.Value) return;
        Inventory inv = p.GetInventory();
        if (!inv.ContainsItem(e.Item) || !Allowed(e.Item, e.Recipe)) return;

        // Never takes more than the one stack held.
        count = Mathf.Clamp(count, 1, e.Item.m_stack);
        List<(ItemDrop drop, int amount)> give = Returns(e.Item, e.Recipe, count);
        // Returns are checked before removal and removal before giving, so the item is never lost
        // for nothing and nothing is given without removal.
        if (give.Count == 0) return; // Nothing returnable: do not waste the item.
        if (!inv.RemoveItem(e.Item, count)) return;

        long id = p.GetPlayerID();
        string name = p.GetPlayerName();
        foreach ((ItemDrop drop, int total) in give)
        {
            int left = total;
            while (left > 0)
            {
                // Splits the amount into stacks no larger than the max stack size, with at least 1
                // per stack.
                int stack = Mathf.Min(left,
                    Mathf.Max(1, drop.m_itemData.m_shared.m_maxStackSize));
                left -= stack;
                ItemDrop.ItemData added = inv.AddItem(
                    drop.gameObject.name, stack, 1, 0, id, name);
                // A null result means the stack did not fit; it is dropped in front of the player
                // instead.
                if (added == null)
                {
                    // Does not fit: dropped on the spot, no item lost.
                    ItemDrop.ItemData copy = drop.m_itemData.Clone();
                    copy.m_dropPrefab = drop.gameObject;
                    copy.m_stack = stack;
                    ItemDrop.DropItem(copy, stack,
                        p.transform.position + p.transform.forward + Vector3.up,
                        p.transform.rotation);
                }
            }
        }

        CraftingStation station = p.GetCurrentCraftingStation();
        if (station != null)
            station.m_craftItemDoneEffects.Create(p.transform.position,
                Quaternion.identity, null);
        p.Message(MessageHud.MessageType.Center,
            Plugin.T("Разобрано: ", "Dismantled: ")
            + Localization.instance.Localize(e.Shared.m_name)
            + (count > 1 ? " x" + count : ""));
        // Rebuilds so the smaller stack and the new resources show at once.
        Window.Rebuild();
    }
}
