using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CraftMenu;

/// <summary>
/// What the window is showing right now: the recipes of the current tab,
/// filtered and sorted.
/// </summary>
internal static class Recipes
{
    /// <summary>
    /// On the Vnei tab Gather leaves the list empty, so nothing from here is shown there.
    /// </summary>
    internal enum Tab { Craft, Upgrade, Dismantle, Vnei }

    internal static Tab Current = Tab.Craft;
    internal static string Category = Categories.All;
    internal static string Search = "";

    internal sealed class Entry
    {
        internal Recipe Recipe;
        /// <summary>
        /// Null for a plain craft; the inventory item for an upgrade or a dismantle.
        /// </summary>
        internal ItemDrop.ItemData Item;
        internal bool CanCraft;
        internal string Name;
        internal string Category;
        internal int StationLevel;

        internal ItemDrop.ItemData.SharedData Shared => Recipe.m_item.m_itemData.m_shared;
        internal string Prefab => Recipe.m_item.name;
        internal Sprite Icon => Item != null ? Item.GetIcon() : Recipe.m_item.m_itemData.GetIcon();

        /// <summary>
        /// Entries match only when both the recipe and the inventory item are the same objects, so
        /// two upgrades of one recipe on different items stay apart.
        /// </summary>
        internal bool Same(Entry other) => other != null && other.Recipe == Recipe && other.Item == Item;
    }

    private static readonly List<Entry> all = new();
    internal static readonly List<Entry> Shown = new();

    /// <summary>
    /// Favourites are dropped too, so the next lookup reads them again from whichever player is
    /// current.
    /// </summary>
    internal static void Forget() { all.Clear(); Shown.Clear(); Favourites.Forget(); }

    /// <summary>
    /// Copies the recipes out of the game's own list, or, on the dismantle
    /// tab, the player's unequipped items that can be taken apart.
    /// </summary>
    internal static void Gather()
    {
        // Cleared before the early returns, so a missing GUI or player leaves an empty list rather
        // than the previous tab's.
        all.Clear();
        InventoryGui gui = InventoryGui.instance;
        Player player = Player.m_localPlayer;
        if (gui == null || player == null || Current == Tab.Vnei) return;
        if (Current == Tab.Dismantle)
        {
            foreach (ItemDrop.ItemData item in player.GetInventory().GetAllItems())
            {
                // Equipped items are never offered for dismantling.
                if (item == null || item.m_equipped) continue;
                if (!Dismantle.Possible(item, out Recipe recipe)) continue;
                all.Add(Make(recipe, item, Dismantle.Allowed(item, recipe)));
            }
            return;
        }
        foreach (var pair in gui.m_availableRecipes)
        {
            if (pair.Recipe == null) continue;
            all.Add(Make(pair.Recipe, pair.ItemData, pair.CanCraft));
        }
    }

    private static Entry Make(Recipe recipe, ItemDrop.ItemData item, bool can)
    {
        Entry entry = new()
        {
            Recipe = recipe,
            Item = item,
            CanCraft = can,
            Name = Localization.instance.Localize(recipe.m_item.m_itemData.m_shared.m_name),
            Category = Categories.Of(recipe.m_item.m_itemData.m_shared)
        };
        // The station level is taken for the quality the item will have
        // after the craft; a new item counts as quality 1.
        int quality = item != null ? item.m_quality + (Current == Tab.Upgrade ? 1 : 0) : 1;
        // A recipe without a station gets level 0 and sorts first by station. For an upgrade of a
        // quality 2 item the level is asked for quality 3; on the dismantle tab the item's own
        // quality 2 is used.
        entry.StationLevel = recipe.m_craftingStation != null ? recipe.GetRequiredStationLevel(quality) : 0;
        return entry;
    }

    /// <summary>
    /// All that the window shows is this list, so every filter is a sentence
    /// about it: category, availability, favourites and the search box.
    /// </summary>
    internal static void Filter()
    {
        Shown.Clear();
        string needle = Search.Trim();
        bool only = OnlyAvailable;
        bool favs = Plugin.FavouritesOnly.Value;
        foreach (Entry entry in all)
        {
            if (Category != Categories.All && entry.Category != Category) continue;
            if (only && !entry.CanCraft) continue;
            // With only-available on, dismantle also leaves out items in the inventory row with y
            // 0.
            if (only && Current == Tab.Dismantle && entry.Item != null && entry.Item.m_gridPos.y == 0) continue;
            if (favs && !Favourites.Has(entry.Prefab)) continue;
            // Either the localized name, compared in the current culture, or the prefab name,
            // compared ordinally, may hold the text. A blank or all-space search filters nothing.
            if (needle.Length > 0 && entry.Name.IndexOf(needle, System.StringComparison.CurrentCultureIgnoreCase) < 0
                && entry.Prefab.IndexOf(needle, System.StringComparison.OrdinalIgnoreCase) < 0) continue;
            Shown.Add(entry);
        }
        var order = Sorting.Of(Plugin.Sort.Value);
        var indexed = Shown.Select((e, i) => (e, i)).ToList();
        // List.Sort is not stable, so ties fall back to the gathered order to keep the list from
        // reshuffling between refreshes.
        indexed.Sort((a, b) => { int c = order(a.e, b.e); return c != 0 ? c : a.i.CompareTo(b.i); });
        Shown.Clear();
        Shown.AddRange(indexed.Select(p => p.e));
    }

    // The dismantle tab keeps its own "only available" flag, apart from the saved one.
    internal static bool OnlyAvailable =>
        Current == Tab.Dismantle ? DismantleOnlyAvailable : Plugin.OnlyAvailable.Value;

    internal static bool DismantleOnlyAvailable = true;

    internal static void ToggleOnlyAvailable()
    {
        if (Current == Tab.Dismantle)
        {
            // This flag is not saved, so the window is refreshed here.
            DismantleOnlyAvailable = !DismantleOnlyAvailable;
            Window.Refresh();
            return;
        }
        Plugin.OnlyAvailable.Value = !Plugin.OnlyAvailable.Value;
    }

    internal static int Count => all.Count;

    /// <summary>
    /// Counts come from the whole gathered list, before any filter but the tab.
    /// </summary>
    internal static int CountIn(string category) =>
        category == Categories.All ? all.Count : all.Count(e => e.Category == category);
}

/// <summary>
/// Favourites for this character, kept in the player's custom data so they
/// are saved together with it.
/// </summary>
internal static class Favourites
{
    private const string Key = "welvotra.craftmenu.favourites";
    private static HashSet<string> set;
    private static Player owner;

    internal static void Forget() { set = null; owner = null; }

    private static HashSet<string> Set()
    {
        Player player = Player.m_localPlayer;
        // The cache is rebuilt when the local player changes, so each character reads its own
        // list.
        if (set == null || owner != player)
        {
            owner = player;
            set = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
            // Stored as one comma-joined string; empty pieces are skipped, and names match
            // case-insensitively.
            if (player != null && player.m_customData.TryGetValue(Key, out string s))
                foreach (string p in s.Split(','))
                    if (p.Length > 0) set.Add(p);
        }
        return set;
    }

    internal static bool Has(string prefab) => prefab != null && Set().Contains(prefab);

    internal static void Toggle(string prefab)
    {
        if (prefab == null) return;
        var s = Set();
        if (!s.Remove(prefab)) s.Add(prefab);
        // Written back on every toggle; with no player the change lives only in the cache.
        if (owner != null) owner.m_customData[Key] = string.Join(",", s);
    }
}
