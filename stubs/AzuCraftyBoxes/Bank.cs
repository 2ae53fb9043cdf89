// Stand-in for the AzuCraftyBoxes mod: the bank of what the player and the chests near them hold. Not the mod's code.
using System.Collections.Generic;
using UnityEngine;

namespace AzuCraftyBoxes.Patches
{
    public static class InventoryGuiCollectRequirements
    {
        // Fills the bank from the player's inventory and every chest within 20 units of the player.
        public static void Prefix(InventoryGui __instance)
        {
            Dictionary<string, int> bank = Util.Functions.UiItemBank.Items;
            Player player = Player.m_localPlayer;
            var inventories = new List<Inventory> { player.GetInventory() };
            inventories.AddRange(Util.Functions.UiItemBank.Chests(player));
            bank.Clear();
            foreach (Inventory inventory in inventories)
                foreach (ItemDrop.ItemData item in inventory.GetAllItems())
                    bank[item.m_shared.m_name] = bank.GetValueOrDefault(item.m_shared.m_name) + item.m_stack;
        }
    }
}

namespace AzuCraftyBoxes.Util.Functions
{
    public static class UiItemBank
    {
        internal static readonly Dictionary<string, int> Items = new();

        // The bank's total of an item by its shared name, all qualities.
        public static int GetTotalAnyQuality(string name) => Items.GetValueOrDefault(name);

        // The inventories of the chests within 20 units of the player.
        internal static IEnumerable<Inventory> Chests(Player player)
        {
            foreach (Container chest in Object.FindObjectsOfType<Container>())
                if (Vector3.Distance(chest.transform.position, player.transform.position) <= 20f)
                    yield return chest.GetInventory();
        }
    }
}
