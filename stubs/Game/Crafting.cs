// Stand-in for the game's own crafting data (Recipe, Piece.Requirement, ObjectDB, CraftingStation, EffectList). Not the game's code.
using System.Collections.Generic;
using UnityEngine;

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1, m_minStationLevel = 1, m_listSortWeight = 100;
    public bool m_enabled = true, m_requireOnlyOneIngredient;
    public CraftingStation m_craftingStation;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];

    public CraftingStation GetRequiredStation(int quality) => m_craftingStation;

    // Each quality above the first needs a station one level higher.
    public int GetRequiredStationLevel(int quality) => Mathf.Max(1, m_minStationLevel) + quality - 1;
}

public static class Piece
{
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1, m_amountPerLevel = 1;
        public bool m_recover = true, m_upgraderResource;

        public int GetAmount(int quality) => quality <= 1 ? m_amount : (quality - 1) * m_amountPerLevel;
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new();
    public List<Recipe> m_recipes = new();

    private void Awake() => instance = this;

    public GameObject GetItemPrefab(string name) => m_items.Find(item => item.name == name);

    // The enabled recipe that makes an item of that kind.
    public Recipe GetRecipe(ItemDrop.ItemData item) =>
        m_recipes.Find(r => r.m_enabled && r.m_item != null && r.m_item.m_itemData.m_shared.m_name == item.m_shared.m_name);
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
    public Sprite m_icon;
    // The station's level with its extensions; the host sets it.
    public int m_level = 1;
    public bool m_upgrader, m_canRepair = true;
    public Skills.SkillType m_craftingSkill;
    public EffectList m_craftItemEffects = new(), m_craftItemDoneEffects = new();

    public int GetLevel(bool checkExtensions = true) => m_level;

    public bool CheckUsable(Player player, bool showMessage) => true;
}

// Effects are sounds and particles: none are made here.
public class EffectList
{
    public GameObject[] Create(Vector3 position, Quaternion rotation, Transform parent) => new GameObject[0];
}
