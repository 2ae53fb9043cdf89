// Stand-in for the VNEI mod's item index: the items the ObjectDB holds, by prefab name. Not VNEI's code.
using System.Collections.Generic;
using UnityEngine;

namespace VNEI.Logic
{
    public class Item
    {
        public GameObject prefab;
        public string localizedName;

        internal ItemDrop.ItemData Data => prefab.GetComponent<ItemDrop>().m_itemData;
    }

    public static class Indexing
    {
        private static List<Item> items;
        private static readonly Dictionary<string, Item> byName = new Dictionary<string, Item>();

        /// The indexed items in the ObjectDB's order, indexed on first use.
        internal static List<Item> Items
        {
            get
            {
                if (items != null) return items;
                items = new List<Item>();
                foreach (GameObject prefab in ObjectDB.instance.m_items)
                {
                    var drop = prefab.GetComponent<ItemDrop>();
                    if (drop == null) continue;
                    var item = new Item { prefab = prefab, localizedName = Localization.instance.Localize(drop.m_itemData.m_shared.m_name) };
                    items.Add(item);
                    byName[prefab.name] = item;
                }
                return items;
            }
        }

        public static Item GetItem(string prefabName)
        {
            _ = Items;
            return byName.TryGetValue(prefabName, out var item) ? item : null;
        }
    }
}
