/*
 * Assigns each recipe the latest biome tier among its ingredients, and supplies a localized tier
 * name and a boss-trophy icon for display. Of looks ingredient prefab names up in a fixed table.
 * For names not in the table, it follows the ingredient's own recipe from ObjectDB recursively and
 * keeps every answer in a per-recipe cache. Icon resolves the tier's trophy prefab through
 * ObjectDB and caches the sprite. Clear empties both caches so later calls recompute from the
 * current ObjectDB.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace CraftMenu;

/// <summary>Mapping of material to the biome on which it appears (by drop tables).</summary>
internal static class Biomes
{
    /// <summary>
    /// Declaration order is the progression order: Of compares tiers with &gt;, so a later member
    /// wins, and None sorts below Meadows.
    /// </summary>
    internal enum Tier
    {
        None, Meadows, BlackForest, Swamp, Mountain, Plains, Mistlands, Ashlands, DeepNorth
    }

    /// <summary>Item → biome, by prefab name.</summary>
    private static readonly Dictionary<string, Tier> Materials = new(
        System.StringComparer.OrdinalIgnoreCase)
    {
        // Black Forest.
        { "Copper", Tier.BlackForest }, { "CopperOre", Tier.BlackForest },
        { "Tin", Tier.BlackForest }, { "TinOre", Tier.BlackForest },
        { "Bronze", Tier.BlackForest }, { "BronzeNails", Tier.BlackForest },
        { "RoundLog", Tier.BlackForest }, { "FineWood", Tier.BlackForest },
        { "TrollHide", Tier.BlackForest }, { "SurtlingCore", Tier.BlackForest },
        { "Thistle", Tier.BlackForest }, { "GreydwarfEye", Tier.BlackForest },
        { "Blueberries", Tier.BlackForest }, { "Carrot", Tier.BlackForest },
        { "Coal", Tier.BlackForest },
        // Swamp.
        { "Iron", Tier.Swamp }, { "IronScrap", Tier.Swamp },
        { "IronNails", Tier.Swamp }, { "Chain", Tier.Swamp },
        { "ElderBark", Tier.Swamp }, { "Guck", Tier.Swamp },
        { "Bloodbag", Tier.Swamp }, { "Entrails", Tier.Swamp },
        { "Turnip", Tier.Swamp }, { "Ooze", Tier.Swamp },
        { "WitheredBone", Tier.Swamp }, { "Root", Tier.Swamp },
        // Mountains.
        { "Silver", Tier.Mountain }, { "SilverOre", Tier.Mountain },
        { "WolfPelt", Tier.Mountain }, { "WolfFang", Tier.Mountain },
        { "Obsidian", Tier.Mountain }, { "Crystal", Tier.Mountain },
        { "FreezeGland", Tier.Mountain }, { "DragonTear", Tier.Mountain },
        { "Onion", Tier.Mountain }, { "WolfHairBundle", Tier.Mountain },
        { "JuteRed", Tier.Mountain }, { "WolfClaw", Tier.Mountain },
        // Plains.
        { "BlackMetal", Tier.Plains }, { "BlackMetalScrap", Tier.Plains },
        { "LinenThread", Tier.Plains }, { "Flax", Tier.Plains },
        { "Barley", Tier.Plains }, { "LoxPelt", Tier.Plains },
        { "Needle", Tier.Plains }, { "Tar", Tier.Plains },
        { "Cloudberry", Tier.Plains }, { "Fuling", Tier.Plains },
        { "Tunic", Tier.Plains },
        // Mistlands.
        { "YggdrasilWood", Tier.Mistlands }, { "Eitr", Tier.Mistlands },
        { "Softtissue", Tier.Mistlands }, { "BlackMarble", Tier.Mistlands },
        { "Carapace", Tier.Mistlands }, { "ScaleHide", Tier.Mistlands },
        { "Mandible", Tier.Mistlands }, { "Sap", Tier.Mistlands },
        { "JuteBlue", Tier.Mistlands }, { "RoyalJelly", Tier.Mistlands },
        { "MushroomMagecap", Tier.Mistlands },
        { "MushroomJotunPuffs", Tier.Mistlands },
        { "BlackCore", Tier.Mistlands }, { "Wisp", Tier.Mistlands },
        { "Bilebag", Tier.Mistlands }, { "CeramicPlate", Tier.Mistlands },
        { "Sword_Mistwalker", Tier.Mistlands },
        // Ashlands.
        { "FlametalNew", Tier.Ashlands },
        { "FlametalOreNew", Tier.Ashlands }, { "Flametal", Tier.Ashlands },
        { "CharcoalResin", Tier.Ashlands }, { "AskHide", Tier.Ashlands },
        { "AskBladder", Tier.Ashlands }, { "MorgenSinew", Tier.Ashlands },
        { "MorgenHeart", Tier.Ashlands }, { "Grausten", Tier.Ashlands },
        { "Blackwood", Tier.Ashlands }, { "BonemawSerpentTooth", Tier.Ashlands },
        { "BonemawSerpentScale", Tier.Ashlands },
        { "ProustitePowder", Tier.Ashlands }, { "VoltureEgg", Tier.Ashlands },
        { "CelestialFeather", Tier.Ashlands }, { "GemstoneBlue", Tier.Ashlands },
        { "GemstoneGreen", Tier.Ashlands }, { "GemstoneRed", Tier.Ashlands },
        { "MoltenCore", Tier.Ashlands },
        { "Vineberry", Tier.Ashlands }, { "SulfurStone", Tier.Ashlands },
        { "FaderDrop", Tier.Ashlands }, { "Pot_Shard_Green", Tier.Ashlands },
        { "ShieldCore", Tier.Ashlands }, { "DvergrNeedle", Tier.Ashlands },
        { "AsksvinPelt", Tier.Ashlands },
    };

    /// <summary>
    /// Returns the highest tier reached by any ingredient, either directly or through that
    /// ingredient's own recipe, with Meadows as the floor when nothing listed is found. For
    /// example, a recipe needing Bronze (BlackForest) and Iron (Swamp) yields Swamp, and one
    /// needing an unlisted intermediate whose recipe needs Silver yields Mountain.
    /// </summary>
    internal static Tier Of(Recipe recipe)
    {
        // A null recipe gives None and is never cached.
        if (recipe == null) return Tier.None;
        if (cache.TryGetValue(recipe, out Tier cached)) return cached;
        // The placeholder is written before the walk, so a recipe chain that loops back to this
        // recipe finds a cache entry and stops. The real tier replaces it at the end.
        cache[recipe] = Tier.Meadows; // Guard against cycles.

        // Starting at Meadows means the cycle placeholder can never raise the result.
        Tier best = Tier.Meadows;
        foreach (Piece.Requirement req in recipe.m_resources)
        {
            if (req.m_resItem == null) continue;
            // Lookup is by prefab object name, case-insensitive through the table's comparer.
            string name = req.m_resItem.gameObject.name;
            if (Materials.TryGetValue(name, out Tier t))
            {
                if (t > best) best = t;
            }
            else if (!Materials.ContainsKey(name) && ObjectDB.instance != null)
            {
                // An intermediate: its own recipe is walked.
                Recipe inner = ObjectDB.instance.GetRecipe(req.m_resItem.m_itemData);
                // Recurses only into a different recipe that is not yet cached. A recipe already
                // in the cache, including one still being walked higher up the chain with its
                // Meadows placeholder, is read from the cache in the branch below instead.
                if (inner != null && inner != recipe && !cache.ContainsKey(inner))
                {
                    Tier deep = Of(inner);
                    if (deep > best) best = deep;
                }
                else if (inner != null && cache.TryGetValue(inner, out Tier seen)
                         && seen > best)
                {
                    // The cached value may be a Meadows placeholder, which never beats best, or a
                    // finished tier from an earlier walk.
                    best = seen;
                }
            }
        }
        // Overwrites the placeholder, so the final tier is what later calls get.
        return cache[recipe] = best;
    }

    /// <summary>
    /// Passes the Russian and English names to Plugin.T; None and any other value give an empty
    /// string.
    /// </summary>
    internal static string Name(Tier t) => t switch
    {
        Tier.Meadows => Plugin.T("Луга", "Meadows"),
        Tier.BlackForest => Plugin.T("Чёрный лес", "Black Forest"),
        Tier.Swamp => Plugin.T("Болота", "Swamp"),
        Tier.Mountain => Plugin.T("Горы", "Mountain"),
        Tier.Plains => Plugin.T("Равнины", "Plains"),
        Tier.Mistlands => Plugin.T("Туманные земли", "Mistlands"),
        Tier.Ashlands => Plugin.T("Пепельные земли", "Ashlands"),
        Tier.DeepNorth => Plugin.T("Глубокий север", "Deep North"),
        _ => "",
    };

    /// <summary>The boss trophy of the tier.</summary>
    private static readonly Dictionary<Tier, string> Trophies = new()
    {
        { Tier.Meadows, "TrophyEikthyr" },
        { Tier.BlackForest, "TrophyTheElder" },
        { Tier.Swamp, "TrophyBonemass" },
        { Tier.Mountain, "TrophyDragonQueen" },
        { Tier.Plains, "TrophyGoblinKing" },
        { Tier.Mistlands, "TrophySeekerQueen" },
        { Tier.Ashlands, "TrophyFader" },
        { Tier.DeepNorth, "TrophyFader" },
    };

    /// <summary>
    /// Keyed by Recipe instance; holds both finished tiers and in-progress placeholders.
    /// </summary>
    private static readonly Dictionary<Recipe, Tier> cache = new();

    /// <summary>The trophy icon of the tier.</summary>
    private static readonly Dictionary<Tier, Sprite> icons = new();

    /// <summary>
    /// Returns the first icon of the tier's boss trophy item, or null when the tier has no trophy
    /// (None), ObjectDB is not up, or the prefab has no ItemDrop or icons. Only found sprites are
    /// cached, so a null result is retried on the next call.
    /// </summary>
    internal static Sprite Icon(Tier t)
    {
        if (icons.TryGetValue(t, out Sprite cached)) return cached;
        Sprite sprite = null;
        if (Trophies.TryGetValue(t, out string trophy)
            && ObjectDB.instance != null)
        {
            ItemDrop drop = ObjectDB.instance.GetItemPrefab(trophy)
                ?.GetComponent<ItemDrop>();
            if (drop != null && drop.m_itemData.m_shared.m_icons != null
                && drop.m_itemData.m_shared.m_icons.Length > 0)
                sprite = drop.m_itemData.m_shared.m_icons[0];
        }

        if (sprite != null) icons[t] = sprite;
        return sprite;
    }

    /// <summary>
    /// Empties the tier and icon caches; entries from an older ObjectDB would otherwise keep being
    /// returned.
    /// </summary>
    internal static void Clear()
    {
        cache.Clear();
        icons.Clear();
    }
}
