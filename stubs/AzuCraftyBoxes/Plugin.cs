// Stand-in for the AzuCraftyBoxes mod's plug-in: crafting with what the chests near the player hold. Not the mod's code.
using System.Linq;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using AzuCraftyBoxes.Util.Functions;

namespace AzuCraftyBoxes
{
    [BepInPlugin("AzuCraftyBoxes", "AzuCraftyBoxes", "0.1.0")]
    public class Plugin : BaseUnityPlugin
    {
        private void Awake() => new Harmony("AzuCraftyBoxes").PatchAll(typeof(Plugin).Assembly);

        // Where the inventory falls short, the chests' share counts too.
        [HarmonyPatch(typeof(Player), nameof(Player.HaveRequirements))]
        private static class HaveRequirements
        {
            private static void Postfix(Player __instance, Recipe recipe, int qualityLevel, int amount, ref bool __result)
            {
                if (__result) return;
                var chests = UiItemBank.Chests(__instance).ToList();
                __result = Player.Counted(recipe, __instance.GetCurrentCraftingStation()).All(req =>
                {
                    string name = req.m_resItem.m_itemData.m_shared.m_name;
                    return __instance.GetInventory().CountItems(name) + chests.Sum(chest => chest.CountItems(name))
                        >= req.GetAmount(qualityLevel) * amount;
                });
            }
        }

        // What the inventory lacks is taken from the chests first; the game then takes the rest from the inventory.
        [HarmonyPatch(typeof(Player), nameof(Player.ConsumeResources))]
        private static class ConsumeResources
        {
            private static void Prefix(Player __instance, Recipe recipe, int qualityLevel, int amount)
            {
                var chests = UiItemBank.Chests(__instance).ToList();
                foreach (Piece.Requirement req in Player.Counted(recipe, __instance.GetCurrentCraftingStation()))
                {
                    string name = req.m_resItem.m_itemData.m_shared.m_name;
                    int lacking = req.GetAmount(qualityLevel) * amount - __instance.GetInventory().CountItems(name);
                    foreach (Inventory chest in chests)
                    {
                        if (lacking <= 0) break;
                        int taken = Mathf.Min(lacking, chest.CountItems(name));
                        chest.RemoveItem(name, taken);
                        lacking -= taken;
                    }
                }
            }
        }
    }
}
