/*
 * Defines the item tabs and sorts items into them. Each tab is a Category with a string key, a
 * sprite name and Russian and English names, and List holds the tabs in a fixed order with All
 * first. Find resolves a stored key back to its tab. Of maps an item's shared data to one of the
 * key constants, using its item type, skill and food values.
 */
using System.Collections.Generic;
using System.Linq;

namespace CraftMenu;

/// <summary>Item tabs on the left.</summary>
internal static class Categories
{
    /// <summary>
    /// Keys are plain lowercase strings compared by exact match in Find, so any stored key must use
    /// these exact values.
    /// </summary>
    internal const string All = "all";
    internal const string Melee = "melee";
    internal const string Ranged = "ranged";
    internal const string Magic = "magic";
    internal const string Ammo = "ammo";
    internal const string Shields = "shields";
    internal const string Armor = "armor";
    internal const string Tools = "tools";
    internal const string Food = "food";
    internal const string Meads = "meads";
    internal const string Materials = "materials";
    internal const string Trophies = "trophies";
    internal const string Misc = "misc";

    /// <summary>
    /// Name is computed on each read from Ru and En through Plugin.T rather than stored.
    /// </summary>
    internal sealed class Category
    {
        internal string Key, Sprite, Ru, En;
        internal string Name => Plugin.T(Ru, En);
    }

    /// <summary>
    /// All must stay at index 0, since Find falls back to List[0].
    /// </summary>
    internal static readonly Category[] List =
    {
        new() { Key = All, Sprite = "category_all", Ru = "Все", En = "All" },
        new()
        {
            Key = Melee, Sprite = "category_melee",
            Ru = "Ближний бой", En = "Melee",
        },
        new()
        {
            Key = Ranged, Sprite = "category_ranged",
            Ru = "Дальний бой", En = "Ranged",
        },
        new() { Key = Magic, Sprite = "category_magic", Ru = "Магия", En = "Magic" },
        new()
        {
            Key = Ammo, Sprite = "category_arrows",
            Ru = "Стрелы и болты", En = "Arrows and bolts",
        },
        new()
        {
            Key = Shields, Sprite = "category_shields",
            Ru = "Щиты", En = "Shields",
        },
        new() { Key = Armor, Sprite = "category_armor", Ru = "Броня", En = "Armor" },
        new()
        {
            Key = Tools, Sprite = "category_tools",
            Ru = "Инструменты", En = "Tools",
        },
        new() { Key = Food, Sprite = "category_food", Ru = "Еда", En = "Food" },
        new()
        {
            Key = Meads, Sprite = "category_meads",
            Ru = "Медовухи", En = "Meads",
        },
        new()
        {
            Key = Materials, Sprite = "category_materials",
            Ru = "Материалы", En = "Materials",
        },
        new()
        {
            Key = Trophies, Sprite = "category_trophies",
            Ru = "Трофеи", En = "Trophies",
        },
        new()
        {
            Key = Misc, Sprite = "category_misc", Ru = "Прочее", En = "Other",
        },
    };

    /// <summary>
    /// Compares keys with ordinal equality; an unknown or null key gives the All tab rather than
    /// null.
    /// </summary>
    internal static Category Find(string key) =>
        List.FirstOrDefault(c => c.Key == key) ?? List[0];

    /// <summary>
    /// Returns a key constant, never null: a null shared gives Misc, as does any item type not
    /// matched below.
    /// </summary>
    internal static string Of(ItemDrop.ItemData.SharedData shared)
    {
        if (shared == null) return Misc;
        Skills.SkillType skill = shared.m_skillType;
        switch (shared.m_itemType)
        {
            case ItemDrop.ItemData.ItemType.OneHandedWeapon:
            case ItemDrop.ItemData.ItemType.Bow:
            case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
            case ItemDrop.ItemData.ItemType.Attach_Atgeir:
            case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                // Skill is checked before item type, so any weapon with a magic skill, even one of
                // type Bow, lands in Magic.
                if (skill == Skills.SkillType.ElementalMagic || skill == Skills.SkillType.BloodMagic)
                    return Magic;
                if (skill == Skills.SkillType.Bows || skill == Skills.SkillType.Crossbows
                    || shared.m_itemType == ItemDrop.ItemData.ItemType.Bow)
                    return Ranged;
                // Pickaxes of any handedness count as tools, but axes only when one-handed; a
                // two-handed axe with the Axes skill falls through to Melee.
                if (skill == Skills.SkillType.Pickaxes
                    || (skill == Skills.SkillType.Axes && shared.m_itemType == ItemDrop.ItemData.ItemType.OneHandedWeapon))
                    return Tools;
                return Melee;
            case ItemDrop.ItemData.ItemType.Shield:
                return Shields;
            case ItemDrop.ItemData.ItemType.Ammo:
            case ItemDrop.ItemData.ItemType.AmmoNonEquipable:
                return Ammo;
            case ItemDrop.ItemData.ItemType.Helmet:
            case ItemDrop.ItemData.ItemType.Chest:
            case ItemDrop.ItemData.ItemType.Hands:
            case ItemDrop.ItemData.ItemType.Legs:
            case ItemDrop.ItemData.ItemType.Shoulder:
            case ItemDrop.ItemData.ItemType.Utility:
            case ItemDrop.ItemData.ItemType.Trinket:
                return Armor;
            // Torches join Tools along with the Tool type.
            case ItemDrop.ItemData.ItemType.Torch:
            case ItemDrop.ItemData.ItemType.Tool:
                return Tools;
            // Any positive food, stamina or eitr value makes it Food; all three at zero or below
            // make it Meads.
            case ItemDrop.ItemData.ItemType.Consumable:
                // Meads are the same Consumable, but without food.
                return shared.m_food > 0f || shared.m_foodStamina > 0f || shared.m_foodEitr > 0f
                    ? Food : Meads;
            case ItemDrop.ItemData.ItemType.Material:
                return Materials;
            case ItemDrop.ItemData.ItemType.Trophy:
                return Trophies;
            default:
                return Misc;
        }
    }
}
