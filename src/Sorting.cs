/*
 * Turns a sort mode index into a comparison of recipe entries, built as a chain of tie-breakers in
 * which the first nonzero result decides. Names holds the Russian and English label for each mode,
 * at the same index Of uses. Recipes.Filter adds the original list position as the final
 * tie-break, which keeps equal entries in their gathered order.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace CraftMenu;

internal static class Sorting
{
    internal static readonly (string Ru, string En)[] Names =
    {
        ("По умолчанию", "Default"),
        ("По имени", "By name"),
        ("По уровню станции", "By station level"),
        ("По биому", "By biome"),
        ("По весу", "By weight")
    };

    /// <summary>
    /// An index outside Names gives an empty label instead of throwing.
    /// </summary>
    internal static string Name(int i) => i < 0 || i >= Names.Length ? "" : Plugin.T(Names[i].Ru, Names[i].En);

    /// <summary>
    /// Any mode not listed, including 0, sorts craftable recipes first, then by the game's list
    /// sort weight, then by name and item quality.
    /// </summary>
    internal static System.Comparison<Recipes.Entry> Of(int mode) => mode switch
    {
        1 => (a, b) => Chain(ByName(a, b), ByLevel(a, b)),
        2 => (a, b) => Chain(ByStation(a, b), ByName(a, b), ByLevel(a, b)),
        3 => (a, b) => Chain(ByBiome(a, b), ByStation(a, b), ByName(a, b), ByLevel(a, b)),
        4 => (a, b) => Chain(ByWeight(a, b), ByName(a, b), ByLevel(a, b)),
        _ => (a, b) => Chain(ByCraftable(a, b), ByWeightKey(a, b), ByName(a, b), ByLevel(a, b)),
    };

    /// <summary>
    /// Each comparison is computed before Chain runs; Chain only picks the first nonzero one.
    /// </summary>
    private static int Chain(params int[] results) { foreach (int r in results) if (r != 0) return r; return 0; }
    /// <summary>
    /// The arguments are reversed, so true sorts before false.
    /// </summary>
    private static int ByCraftable(Recipes.Entry a, Recipes.Entry b) => b.CanCraft.CompareTo(a.CanCraft);
    private static int ByWeightKey(Recipes.Entry a, Recipes.Entry b) => a.Recipe.m_listSortWeight.CompareTo(b.Recipe.m_listSortWeight);
    private static int ByName(Recipes.Entry a, Recipes.Entry b) => string.Compare(a.Name, b.Name, System.StringComparison.CurrentCultureIgnoreCase);
    /// <summary>
    /// Higher quality comes first. The result is 0 when either entry is a plain craft with no item.
    /// </summary>
    private static int ByLevel(Recipes.Entry a, Recipes.Entry b) => a.Item == null || b.Item == null ? 0 : b.Item.m_quality.CompareTo(a.Item.m_quality);
    private static int ByStation(Recipes.Entry a, Recipes.Entry b) => a.StationLevel.CompareTo(b.StationLevel);
    private static int ByBiome(Recipes.Entry a, Recipes.Entry b) => Biomes.Of(a.Recipe).CompareTo(Biomes.Of(b.Recipe));
    private static int ByWeight(Recipes.Entry a, Recipes.Entry b) => a.Recipe.m_item.m_itemData.m_shared.m_weight.CompareTo(b.Recipe.m_item.m_itemData.m_shared.m_weight);
}
