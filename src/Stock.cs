using System;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;

namespace CraftMenu
{
    // What the player has of a resource to craft with.
    //
    // The count comes from the game's own InventoryGui.SetupRequirement, run
    // on a cell of our own: a copy of recipeRequirementList[0] kept under an
    // inactive holder. Whatever other mods add to that routine (such as
    // AzuCraftyBoxes' chests) is then part of the number.
    internal static class Stock
    {
        /// <summary>
        /// Built once by Cell() and kept until Forget(), so every Have call reuses the same cell.
        /// </summary>
        private static GameObject holder;
        private static Transform cell;
        private static bool measuring;
        private static int measured;

        // `quality` and `multiplier` are handed on to the game's own
        // requirement setup, at least 1 each.
        internal static int Have(Player player, Piece.Requirement req, int quality,
                                 int multiplier)
        {
            string name = req.m_resItem.m_itemData.m_shared.m_name;
            // The plain inventory count is the result when no cell can be made, and the floor of
            // any measured count.
            int inventory = player.GetInventory().CountItems(name, -1, true);
            Transform c = Cell();
            // With no InventoryGui yet, or no requirement row to copy, only the inventory counts.
            if (c == null) return inventory;
            // The postfix reads only while this is set and only for our own cell, so the game's
            // own rows pass through untouched.
            measuring = true;
            // If the postfix never runs, -1 stays here and the Max below falls back to the
            // inventory.
            measured = -1;
            // The finally block clears `measuring` even when the setup throws, so later calls from
            // the game's own menu are never measured.
            try
            {
                // AzuCraftyBoxes' prefix runs before the setup, so its total is read afterwards in
                // the postfix.
                Azu.Begin();
                InventoryGui.SetupRequirement(c, req, player, true,
                    Mathf.Max(1, quality), Mathf.Max(1, multiplier));
            }
            catch (Exception e) { Plugin.Debug("stock: " + e.Message); }
            finally { measuring = false; }
            return Mathf.Max(inventory, measured);
        }

        private static Transform Cell()
        {
            // Unity's null check treats a cell destroyed along with the InventoryGui as null, so a
            // new one is built.
            if (cell != null) return cell;
            var inv = InventoryGui.instance;
            GameObject proto = inv != null && inv.m_recipeRequirementList != null
                && inv.m_recipeRequirementList.Length != 0 ? inv.m_recipeRequirementList[0] : null;
            if (proto == null) return null;
            holder = new GameObject("CraftMenu stock");
            // The holder is inactive before the copy is made, so the copy is never shown.
            holder.SetActive(false);
            // The holder sits under the InventoryGui, so it goes away with it.
            holder.transform.SetParent(inv.transform, false);
            cell = UnityEngine.Object.Instantiate(proto, holder.transform, false).transform;
            return cell;
        }

        internal static void Forget()
        {
            // Destroy takes effect later in the frame, so the fields are cleared now and the next
            // Have builds a fresh cell.
            if (holder != null) UnityEngine.Object.Destroy(holder);
            holder = null;
            cell = null;
        }

        // Reads the count back once the game has set up our own cell.
        [HarmonyPatch(typeof(InventoryGui), "SetupRequirement")]
        private static class Measure
        {
            /// <summary>
            /// Last priority runs this after other mods' postfixes on the same routine.
            /// </summary>
            [HarmonyPriority(Priority.Last)]
            private static void Postfix(Transform elementRoot, Piece.Requirement req, Player player)
            {
                if (!measuring || elementRoot != cell || req == null || req.m_resItem == null) return;
                if (player == null) return;
                string name = req.m_resItem.m_itemData.m_shared.m_name;
                // The count is recomputed rather than read from the cell: the larger of the
                // inventory and AzuCraftyBoxes' total.
                measured = Mathf.Max(player.GetInventory().CountItems(name, -1, true),
                                     Azu.Total(name));
            }
        }

        // AzuCraftyBoxes' own counts, called through its own methods when it
        // is loaded.
        private static class Azu
        {
            private static bool tried;
            private static MethodInfo begin;   // InventoryGuiCollectRequirements.Prefix(InventoryGui)
            private static MethodInfo total;   // UiItemBank.GetTotalAnyQuality(string)

            private static void Find()
            {
                if (tried) return;
                // The lookup is done once; a failed lookup is never retried.
                tried = true;
                // The match is by assembly name, not by plugin GUID.
                var asm = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(
                    a => a.GetName().Name == "AzuCraftyBoxes");
                if (asm == null) return;
                begin = asm.GetType("AzuCraftyBoxes.Patches.InventoryGuiCollectRequirements")
                    ?.GetMethod("Prefix", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                total = asm.GetType("AzuCraftyBoxes.Util.Functions.UiItemBank")
                    ?.GetMethod("GetTotalAnyQuality", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic,
                                null, new[] { typeof(string) }, null);
                if (begin == null || total == null) {
                    total = null;      // never a half of AzuCraftyBoxes
                    begin = null;
                    Plugin.Debug("stock: AzuCraftyBoxes found, its bank not");
                    return;
                }
                Plugin.Log("stock: AzuCraftyBoxes' chests counted in the resources");
            }

            internal static void Begin()
            {
                Find();
                if (begin == null || InventoryGui.instance == null) return;
                // A failure here or in Total clears both methods for the rest of the session,
                // since `tried` stays set.
                try { begin.Invoke(null, new object[] { InventoryGui.instance }); }
                catch (Exception e) { Plugin.Debug("stock: " + e.Message); total = null; begin = null; }
            }

            // its bank's total of an item, of any quality
            internal static int Total(string name)
            {
                // Returning 0 leaves the postfix's Max to the inventory count.
                if (total == null) return 0;
                try { return (int)total.Invoke(null, new object[] { name }); }
                catch (Exception e) { Plugin.Debug("stock: " + e.Message); total = null; begin = null; return 0; }
            }
        }
    }
}
