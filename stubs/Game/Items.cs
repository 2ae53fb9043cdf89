// Stand-in for the game's own item types (ItemDrop with its ItemData and SharedData, StatusEffect, Vector2i). Not the game's code.
using System.Globalization;
using System.Text;
using UnityEngine;

public struct Vector2i
{
    public int x, y;

    public Vector2i(int x, int y) { this.x = x; this.y = y; }

    public static bool operator ==(Vector2i a, Vector2i b) => a.x == b.x && a.y == b.y;
    public static bool operator !=(Vector2i a, Vector2i b) => !(a == b);
    public override bool Equals(object other) => other is Vector2i v && v == this;
    public override int GetHashCode() => (x, y).GetHashCode();
}

public class StatusEffect : ScriptableObject
{
    public Sprite m_icon;
    public string m_name = "", m_tooltip = "";
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    // A copy of the item, amount of it, put into the world at the position as a top object.
    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        var drop = Object.Instantiate(item.m_dropPrefab, position, rotation).GetComponent<ItemDrop>();
        drop.m_itemData = item.Clone();
        drop.m_itemData.m_stack = amount;
        return drop;
    }

    public class ItemData
    {
        public enum ItemType
        {
            Material, Consumable, OneHandedWeapon, TwoHandedWeapon, TwoHandedWeaponLeft, Bow, Attach_Atgeir, Shield,
            Helmet, Chest, Legs, Hands, Shoulder, Utility, Trinket, Ammo, AmmoNonEquipable, Torch, Tool, Trophy, Misc
        }

        // What every item of a kind shares.
        public class SharedData
        {
            public string m_name = "", m_description = "", m_setName = "";
            public Sprite[] m_icons = new Sprite[0];
            public ItemType m_itemType = ItemType.Misc;
            public Skills.SkillType m_skillType;
            public int m_maxStackSize = 1, m_maxQuality = 1, m_variants, m_setSize;
            public float m_weight = 1f, m_food, m_foodStamina, m_foodEitr;
            public bool m_useDurability, m_canBeReparied = true;
            public float m_maxDurability = 100f, m_durabilityPerLevel = 50f;
            public float m_armor, m_armorPerLevel, m_damage, m_damagePerLevel;
            public StatusEffect m_setStatusEffect;
        }

        public SharedData m_shared = new();
        public int m_stack = 1, m_quality = 1, m_variant, m_worldLevel;
        public float m_durability = 100f;
        public bool m_equipped;
        public Vector2i m_gridPos;
        public GameObject m_dropPrefab;
        public long m_crafterID;
        public string m_crafterName = "";

        public ItemData Clone() => (ItemData)MemberwiseClone();

        public Sprite GetIcon() => m_shared.m_icons[Mathf.Clamp(m_variant, 0, m_shared.m_icons.Length - 1)];

        public float GetMaxDurability(int quality) =>
            m_shared.m_maxDurability + Mathf.Max(0, quality - 1) * m_shared.m_durabilityPerLevel;

        // The description, then the stats at that quality, one a line; a set piece ends with its set's two lines.
        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, int worldLevel, int stackOverride = -1)
        {
            SharedData s = item.m_shared;
            int above = Mathf.Max(0, qualityLevel - 1);
            var text = new StringBuilder(s.m_description).Append('\n');
            Line(text, "$item_weight", N(s.m_weight * (stackOverride > 0 ? stackOverride : item.m_stack)));
            if (s.m_maxQuality > 1) Line(text, "$item_quality", qualityLevel.ToString());
            if (s.m_useDurability) Line(text, "$item_durability", N(item.GetMaxDurability(qualityLevel)));
            if (s.m_damage > 0f) Line(text, "$item_damage", N(s.m_damage + above * s.m_damagePerLevel));
            if (s.m_armor > 0f) Line(text, "$item_armor", N(s.m_armor + above * s.m_armorPerLevel));
            if (s.m_food > 0f) Line(text, "$item_food_health", N(s.m_food));
            if (s.m_foodStamina > 0f) Line(text, "$item_food_stamina", N(s.m_foodStamina));
            if (s.m_foodEitr > 0f) Line(text, "$item_food_eitr", N(s.m_foodEitr));
            if (s.m_setStatusEffect != null)
            {
                text.Append('\n');
                Line(text, "$item_setname", s.m_setName);
                Line(text, "$item_setpieces", s.m_setSize.ToString());
            }
            return text.ToString();
        }

        private static void Line(StringBuilder text, string word, string value) =>
            text.Append('\n').Append(word).Append(": <color=orange>").Append(value).Append("</color>");

        private static string N(float value) => value.ToString("0.#", CultureInfo.InvariantCulture);
    }
}
