// Stand-in for the game's own Inventory (items in a grid of slots) and Container (a chest holding one). Not the game's code.
using System.Collections.Generic;
using UnityEngine;

public class Inventory
{
    private readonly int width, height;
    private readonly List<ItemDrop.ItemData> items = new();

    // Row y = 0 is the hotbar.
    public Inventory(int width, int height) { this.width = width; this.height = height; }

    public List<ItemDrop.ItemData> GetAllItems() => items;

    public bool ContainsItem(ItemDrop.ItemData item) => items.Contains(item);

    public int GetEmptySlots() => width * height - items.Count;

    public int CountItems(string name, int quality = -1, bool matchWorldLevel = true)
    {
        int count = 0;
        foreach (var item in items)
            if (item.m_shared.m_name == name && (quality < 0 || item.m_quality == quality)) count += item.m_stack;
        return count;
    }

    // The host places an item at a slot; false when the slot is taken.
    public bool AddItem(ItemDrop.ItemData item, int amount, int x, int y)
    {
        if (items.Exists(i => i.m_gridPos == new Vector2i(x, y))) return false;
        item.m_stack = amount;
        item.m_gridPos = new Vector2i(x, y);
        items.Add(item);
        return true;
    }

    // A stack of the item whose prefab has that name: into the stacks of the same item and quality first, then the
    // first empty slots, row 0 first. Null, with nothing changed, when the whole stack has no room.
    public ItemDrop.ItemData AddItem(string name, int stack, int quality, int variant, long crafterID, string crafterName)
    {
        GameObject prefab = ObjectDB.instance.GetItemPrefab(name);
        ItemDrop.ItemData kind = prefab.GetComponent<ItemDrop>().m_itemData;
        int max = kind.m_shared.m_maxStackSize;
        if (Room(kind.m_shared, quality) < stack) return null;
        ItemDrop.ItemData last = null;
        foreach (var item in items)
        {
            if (stack == 0 || item.m_shared.m_name != kind.m_shared.m_name || item.m_quality != quality || item.m_stack >= max) continue;
            int n = Mathf.Min(stack, max - item.m_stack);
            item.m_stack += n;
            stack -= n;
            last = item;
        }
        for (int y = 0; y < height && stack > 0; y++)
            for (int x = 0; x < width && stack > 0; x++)
            {
                if (items.Exists(i => i.m_gridPos == new Vector2i(x, y))) continue;
                last = kind.Clone();
                last.m_stack = Mathf.Min(stack, max);
                last.m_quality = quality;
                last.m_variant = variant;
                last.m_durability = last.GetMaxDurability(quality);
                last.m_crafterID = crafterID;
                last.m_crafterName = crafterName;
                last.m_worldLevel = Game.m_worldLevel;
                last.m_dropPrefab = prefab;
                last.m_gridPos = new Vector2i(x, y);
                items.Add(last);
                stack -= last.m_stack;
            }
        return last;
    }

    public bool CanAddItem(GameObject prefab, int stack = -1)
    {
        ItemDrop.ItemData kind = prefab.GetComponent<ItemDrop>().m_itemData;
        return Room(kind.m_shared, 1) >= (stack > 0 ? stack : kind.m_stack);
    }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (!items.Contains(item)) return false;
        item.m_stack -= amount;
        if (item.m_stack <= 0) items.Remove(item);
        return true;
    }

    // That many of the item with that shared name, from its stacks in turn.
    public void RemoveItem(string name, int amount)
    {
        foreach (var item in items.ToArray())
        {
            if (amount <= 0) return;
            if (item.m_shared.m_name != name) continue;
            int n = Mathf.Min(amount, item.m_stack);
            RemoveItem(item, n);
            amount -= n;
        }
    }

    // How many of the item at that quality still fit: the rest of its stacks and the empty slots.
    private int Room(ItemDrop.ItemData.SharedData shared, int quality)
    {
        int room = GetEmptySlots() * shared.m_maxStackSize;
        foreach (var item in items)
            if (item.m_shared.m_name == shared.m_name && item.m_quality == quality)
                room += Mathf.Max(0, shared.m_maxStackSize - item.m_stack);
        return room;
    }
}

// A chest.
public class Container : MonoBehaviour
{
    private readonly Inventory inventory = new(8, 4);

    public Inventory GetInventory() => inventory;
}
