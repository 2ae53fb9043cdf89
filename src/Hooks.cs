using System;
using HarmonyLib;

namespace CraftMenu;

// The game's list draws itself; after that we rebuild ours over it.
[HarmonyPatch(typeof(InventoryGui), "Awake")]
internal static class AttachWindow
{
    /// <summary>
    /// Every hook catches and logs its own errors, so a fault here does not break the game's own
    /// method. Each hook does nothing while the mod is disabled.
    /// </summary>
    private static void Postfix(InventoryGui __instance)
    {
        try { if (Plugin.Enabled.Value) Window.Attach(__instance); }
        catch (Exception e) { Plugin.Warn("crafting window: " + e); }
    }
}

/// <summary>
/// Runs after the game has filled its own recipe list.
/// </summary>
[HarmonyPatch(typeof(InventoryGui), "UpdateCraftingPanel")]
internal static class ListFilled
{
    private static void Postfix()
    {
        try { if (Plugin.Enabled.Value) Window.OnGameList(); }
        catch (Exception e) { Plugin.Warn("recipe list: " + e); }
    }
}

[HarmonyPatch(typeof(InventoryGui), "Hide")]
internal static class Closed
{
    private static void Postfix()
    {
        try { if (Plugin.Enabled.Value) Window.OnHide(); }
        catch (Exception e) { Plugin.Warn("close: " + e.Message); }
    }
}

/// <summary>
/// Refreshes the card so it shows the variant just picked.
/// </summary>
[HarmonyPatch(typeof(InventoryGui), "OnVariantSelected")]
internal static class VariantChosen
{
    private static void Postfix()
    {
        try { if (Plugin.Enabled.Value) Window.RefreshCard(); }
        catch (Exception e) { Plugin.Warn("variant: " + e.Message); }
    }
}

/// <summary>
/// While the search or amount field has the keyboard, the game's buttons read as not pressed, so
/// typing into them does not also act in the game.
/// </summary>
[HarmonyPatch(typeof(ZInput), "GetButtonDown")]
internal static class Typing
{
    private static void Postfix(ref bool __result)
    {
        try { if (__result && Plugin.Enabled.Value && Window.Typing) __result = false; }
        catch (Exception e) { Plugin.Warn("typing: " + e.Message); }
    }
}
