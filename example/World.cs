// The example's small fixed world, set up in the game stand-in: two stations (a workbench with levels and a
// forge that upgrades), some twenty items covering every category, recipes with amounts per quality, a
// shield with variants, a set piece, the boss trophies, and a player holding some of them.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ItemType = ItemDrop.ItemData.ItemType;

namespace Example;

/// <summary>
/// Everything here is looked up by prefab name or station key through the two dictionaries below.
/// Build must therefore run before Open, Give or any helper. Within Build, an item has to be made
/// before any recipe names it as a requirement.
/// </summary>
internal static class World
{
    /// <summary>
    /// Keyed by the key given to Station ("workbench", "forge"), which is the name Open takes; a
    /// repeated key replaces the earlier station.
    /// </summary>
    private static readonly Dictionary<string, CraftingStation> stations = new();
    /// <summary>
    /// Prefab name to its ItemDrop, filled only by Item. Req, Recipe and Hold index it directly and
    /// throw KeyNotFoundException on an unknown name; Give checks first.
    /// </summary>
    private static readonly Dictionary<string, ItemDrop> items = new();
    /// <summary>
    /// One 1x1 texture behind every sprite: Icon always cuts its whole rect, so icons differ only
    /// by their names.
    /// </summary>
    private static readonly Texture2D blank = new(1, 1) { name = "blank" };
    /// <summary>
    /// Inactive parent of every item prefab, so the prefabs exist in the scene without being
    /// active.
    /// </summary>
    private static Transform prefabs;

    internal static void Build(string chests)
    {
        // The canvas is sized to the screen and centred on it: at 1920x1080 it is 1920x1080 with
        // its local position at (960, 540).
        var gui = new GameObject("GUI", typeof(RectTransform), typeof(Canvas));
        var screen = (RectTransform)gui.transform;
        screen.sizeDelta = new Vector2(Screen.width, Screen.height);
        screen.localPosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
        // Must exist, and be deactivated, before the first Item call, which parents each prefab
        // here.
        prefabs = new GameObject("prefabs").transform;
        prefabs.gameObject.SetActive(false);
        // Item and Made register into ObjectDB.instance, so this comes before them.
        new GameObject("ObjectDB").AddComponent<ObjectDB>();

        var bench = Station("workbench", "Workbench", "Верстак");
        var forge = Station("forge", "Forge", "Кузница");
        // Only the forge is marked as an upgrader; the tin added to the sword's recipe below is
        // flagged as an upgrader resource to go with it.
        forge.m_upgrader = true;

        // Each trophy stacks to 20 and keeps the default weight of 1.
        foreach (var (prefab, en, ru) in new[] {
            ("TrophyDeer", "Deer trophy", "Трофей: олень"), ("TrophyEikthyr", "Eikthyr trophy", "Трофей: Эйктюр"),
            ("TrophyTheElder", "The Elder trophy", "Трофей: Древний"), ("TrophyBonemass", "Bonemass trophy", "Трофей: Костяная масса"),
            ("TrophyDragonQueen", "Moder trophy", "Трофей: Модер"), ("TrophyGoblinKing", "Yagluth trophy", "Трофей: Яглут"),
            ("TrophySeekerQueen", "The Queen trophy", "Трофей: Королева"), ("TrophyFader", "Fader trophy", "Трофей: Фейдер") })
            Item(prefab, en, ru, ItemType.Trophy, 20);
        // Materials take their stack size and weight here; without a weight argument, as for
        // Stone, the weight is 1.
        Item("Wood", "Wood", "Древесина", ItemType.Material, 50, 0.5f);
        Item("Stone", "Stone", "Камень", ItemType.Material, 50);
        Item("Resin", "Resin", "Смола", ItemType.Material, 50, 0.3f);
        Item("Flint", "Flint", "Кремень", ItemType.Material, 50);
        Item("LeatherScraps", "Leather scraps", "Обрезки кожи", ItemType.Material, 50, 0.5f);
        Item("DeerHide", "Deer hide", "Оленья шкура", ItemType.Material, 50);
        Item("RawMeat", "Raw meat", "Сырое мясо", ItemType.Material, 20);
        Item("Honey", "Honey", "Мёд", ItemType.Material, 50, 0.2f);
        Item("FineWood", "Fine wood", "Тонкая древесина", ItemType.Material, 50, 0.5f);
        Item("SurtlingCore", "Surtling core", "Ядро суртлинга", ItemType.Material, 50);
        Item("Copper", "Copper", "Медь", ItemType.Material, 50);
        Item("Tin", "Tin", "Олово", ItemType.Material, 50);
        Item("Iron", "Iron", "Железо", ItemType.Material, 50);

        // What is crafted: its recipe, what it takes at quality 1 and more a quality up.
        Weapon(Made("Club", "Club", "Дубина", ItemType.OneHandedWeapon, "A heavy stick.", "Тяжёлая палка.", null, 1, ("Wood", 6, 3)), Skills.SkillType.Clubs, 12, 4);
        Weapon(Made("AxeStone", "Stone axe", "Каменный топор", ItemType.OneHandedWeapon, "Fells trees, slowly.", "Рубит деревья, неспешно.", null, 1, ("Wood", 5, 2), ("Stone", 4, 2)), Skills.SkillType.Axes, 10, 2);
        // A null station means crafted by hand, from level 1. A per-level amount of 0 means no
        // more is asked a quality up.
        Made("Hammer", "Hammer", "Молот", ItemType.Tool, "Builds and repairs.", "Строит и чинит.", null, 1, ("Wood", 3, 0), ("Stone", 2, 0));
        Made("Torch", "Torch", "Факел", ItemType.Torch, "Light in the dark.", "Свет во тьме.", null, 1, ("Wood", 1, 0), ("Resin", 1, 0));
        // Made passes no stack or weight to Item, so crafted things start at a stack of 1 and
        // weight 1. Food values, stack sizes and weights are set on the returned data afterwards,
        // as here and for the arrows, bronze and iron plate.
        var meat = Made("CookedMeat", "Cooked meat", "Жареное мясо", ItemType.Consumable, "Warm and filling.", "Тёплое и сытное.", null, 1, ("RawMeat", 1, 0));
        meat.m_food = 30f;
        meat.m_foodStamina = 10f;
        Weapon(Made("KnifeFlint", "Flint knife", "Кремнёвый нож", ItemType.OneHandedWeapon, "Small and sharp.", "Маленький и острый.", bench, 1, ("Wood", 2, 1), ("Flint", 4, 2)), Skills.SkillType.Knives, 10, 3);
        Weapon(Made("SpearFlint", "Flint spear", "Кремнёвое копьё", ItemType.OneHandedWeapon, "Thrust or throw.", "Колоть или метать.", bench, 1, ("Wood", 5, 2), ("Flint", 10, 5)), Skills.SkillType.Spears, 20, 3);
        Weapon(Made("Bow", "Crude bow", "Простой лук", ItemType.Bow, "Bent wood and string.", "Гнутое дерево и тетива.", bench, 1, ("Wood", 10, 5), ("LeatherScraps", 8, 4)), Skills.SkillType.Bows, 22, 4);
        var arrows = Made("ArrowWood", "Wood arrow", "Деревянная стрела", ItemType.Ammo, "Sharpened sticks.", "Заострённые палки.", bench, 1, ("Wood", 8, 0));
        arrows.m_maxStackSize = 100;
        arrows.m_weight = 0.1f;
        // Recipe finds the recipe Made just added; an amount of 20 makes one craft give twenty
        // arrows, which the recipe panel shows as " x20".
        Recipe("ArrowWood").m_amount = 20;
        var shield = Made("ShieldWood", "Wood shield", "Деревянный щит", ItemType.Shield, "Planks against blows.", "Доски против ударов.", bench, 1, ("Wood", 10, 5), ("Resin", 4, 2));
        Armour(shield, 6, 3);
        // Three variants go with the three icons on the next line. The icons share the blank
        // texture and differ only in name.
        shield.m_variants = 3;
        shield.m_icons = new[] { Icon("ShieldWood"), Icon("ShieldWood red"), Icon("ShieldWood blue") };
        Armour(Made("HelmetLeather", "Leather helmet", "Кожаный шлем", ItemType.Helmet, "Better than nothing.", "Лучше, чем ничего.", bench, 1, ("LeatherScraps", 6, 3), ("DeerHide", 2, 1)), 2, 2);
        Armour(Made("CapeDeerHide", "Deer hide cape", "Плащ из оленьей шкуры", ItemType.Shoulder, "Keeps the wind off.", "Спасает от ветра.", bench, 1, ("DeerHide", 4, 2)), 1, 1);
        Made("MeadHealthMinor", "Minor healing mead", "Малый мёд здоровья", ItemType.Consumable, "Heals over time.", "Лечит понемногу.", bench, 1, ("Honey", 2, 0), ("Resin", 1, 0));
        Made("Tankard", "Tankard", "Кружка", ItemType.Misc, "For the mead hall.", "Для медового зала.", bench, 1, ("Wood", 4, 0), ("Resin", 1, 0));
        // Bronze is made before the sword, pickaxe and cuirass that need it, and iron plate before
        // the greaves. Req throws when a requirement's item is not yet in the items map.
        Made("Bronze", "Bronze", "Бронза", ItemType.Material, "Copper and tin.", "Медь и олово.", bench, 2, ("Copper", 2, 0), ("Tin", 1, 0)).m_maxStackSize = 50;
        Made("IronPlate", "Iron plate", "Железная пластина", ItemType.Material, "Hammered iron.", "Кованое железо.", bench, 3, ("Iron", 2, 0)).m_maxStackSize = 50;
        var sword = Made("SwordBronze", "Bronze sword", "Бронзовый меч", ItemType.OneHandedWeapon, "A fine blade.", "Добрый клинок.", bench, 2, ("Bronze", 8, 4), ("Wood", 2, 1), ("LeatherScraps", 2, 1));
        Weapon(sword, Skills.SkillType.Swords, 35, 4);
        // The forge upgrades it with tin.
        var swordRecipe = Recipe("SwordBronze");
        // Arrays cannot grow, so the tin requirement is appended as a new array. It asks 0 tin to
        // craft and 1 per quality up, and is flagged as an upgrader resource.
        swordRecipe.m_resources = swordRecipe.m_resources.Append(new Piece.Requirement { m_resItem = items["Tin"], m_amount = 0, m_amountPerLevel = 1, m_upgraderResource = true }).ToArray();
        Weapon(Made("PickaxeBronze", "Bronze pickaxe", "Бронзовая кирка", ItemType.TwoHandedWeapon, "Breaks rocks and ore.", "Бьёт камень и руду.", bench, 2, ("Bronze", 6, 3), ("Wood", 3, 1)), Skills.SkillType.Pickaxes, 18, 4);
        Weapon(Made("StaffEmbers", "Staff of embers", "Посох углей", ItemType.TwoHandedWeapon, "Fire at a word.", "Огонь по слову.", bench, 3, ("FineWood", 10, 5), ("SurtlingCore", 2, 1)), Skills.SkillType.ElementalMagic, 40, 3);
        var chest = Made("ArmorBronzeChest", "Bronze plate cuirass", "Бронзовый нагрудник", ItemType.Chest, "Heavy bronze plates.", "Тяжёлые бронзовые пластины.", bench, 2, ("Bronze", 5, 3), ("DeerHide", 2, 1));
        Armour(chest, 14, 3);
        // The set bonus is a bare StatusEffect carrying only a name, tooltip and icon. Its tokens
        // are given words in both languages just below.
        var set = ScriptableObject.CreateInstance<StatusEffect>();
        set.m_name = "$se_bronze";
        set.m_tooltip = "$se_bronze_tooltip";
        set.m_icon = Icon("SetBronze");
        Word("$se_bronze", "Bronze guard", "Бронзовая стража");
        Word("$se_bronze_tooltip", "Blocking costs less stamina.", "Блок тратит меньше выносливости.");
        chest.m_setStatusEffect = set;
        chest.m_setName = "bronze";
        // The set is named "bronze" with a size of 3, and is assigned on the cuirass only.
        chest.m_setSize = 3;
        Armour(Made("ArmorIronLegs", "Iron greaves", "Железные поножи", ItemType.Legs, "Plates of iron.", "Железные пластины.", bench, 3, ("IronPlate", 3, 2), ("DeerHide", 2, 1)), 16, 3);

        // Hold adds through Player.m_localPlayer, so this player has to be the local one before
        // the Hold calls that follow.
        var player = new GameObject("Player").AddComponent<Player>();
        player.m_playerName = "Ragnhild";
        player.m_playerID = 7;
        // The last two arguments are the grid column and row. The club goes to (0, 0), and Hold
        // returns its item so it can be marked as equipped.
        Hold("Club", 0, 0).m_equipped = true;
        Hold("Torch", 1, 0);
        Hold("ArrowWood", 2, 0, 20);
        Hold("Hammer", 3, 0);
        // The column counter puts the materials across row 1 in list order: Wood at (0, 1) through
        // RawMeat at (7, 1).
        int x = 0;
        foreach (var (prefab, count) in new[] { ("Wood", 40), ("Stone", 20), ("Resin", 10), ("Flint", 10), ("LeatherScraps", 10), ("DeerHide", 6), ("Bronze", 10), ("RawMeat", 3) })
            Hold(prefab, x++, 1, count);
        Hold("SwordBronze", 0, 2);
        Hold("ShieldWood", 1, 2);
        // Hold sets durability to the quality-1 maximum, and this lowers the helmet's to 40
        // afterwards.
        Hold("HelmetLeather", 2, 2).m_durability = 40f;
        Hold("ArmorBronzeChest", 3, 2);
        Hold("Copper", 4, 2, 4);
        Hold("Tin", 5, 2, 2);
        Hold("Honey", 6, 2, 2);

        // The chests text is "prefab:count" pairs split on commas; "Wood:5,Tin:2" gives the chest
        // 5 wood and 2 tin at quality 1. Null means no chest at all. A pair without a colon throws
        // IndexOutOfRangeException, and a count that is not a number makes int.Parse throw
        // FormatException. The chest stands 2 units along x from the player.
        if (chests != null)
        {
            var box = new GameObject("chest").AddComponent<Container>();
            box.transform.position = player.transform.position + new Vector3(2f, 0f, 0f);
            foreach (string pair in chests.Split(','))
            {
                string[] parts = pair.Split(':');
                box.GetInventory().AddItem(parts[0], int.Parse(parts[1]), 1, 0, 0, "");
            }
        }

        // Under parents each object under the GUI canvas before AddComponent runs. InventoryGui's
        // Awake depends on this, because it puts the variant dialog beside its own object under
        // the same parent.
        Under(gui.transform, "TextInput").AddComponent<TextInput>();
        Under(gui.transform, "InventoryGui").AddComponent<InventoryGui>();
    }

    /// <summary>The player at a station of that level, or at none, opens the inventory.</summary>
    internal static void Open(string station, int level)
    {
        // A null station opens the inventory with no station, so only hand recipes apply. An
        // unknown key prints a message and returns without showing anything.
        CraftingStation at = null;
        if (station != null && !stations.TryGetValue(station, out at)) { System.Console.WriteLine("cannot: no station " + station); return; }
        // The level is not range-checked, and it stays on the station object for later calls.
        // Open("workbench", 3) leaves the bench at level 3 until it is opened again with another
        // level.
        if (at != null) at.m_level = level;
        Player.m_localPlayer.m_currentStation = at;
        InventoryGui.instance.Show();
    }

    /// <summary>Items into the player's inventory.</summary>
    internal static void Give(string prefab, int count, int quality)
    {
        // Count and quality go to AddItem unchecked. A null result from AddItem is reported as no
        // room.
        if (!items.ContainsKey(prefab)) System.Console.WriteLine("cannot: no item " + prefab);
        else if (Player.m_localPlayer.GetInventory().AddItem(prefab, count, quality, 0, 0, "") == null) System.Console.WriteLine("cannot: no room for " + prefab);
    }

    private static GameObject Under(Transform parent, string name)
    {
        var go = new GameObject(name, typeof(RectTransform));
        // Passing false keeps the new object's local position, rotation and scale rather than its
        // world ones.
        go.transform.SetParent(parent, false);
        return go;
    }

    private static void Word(string token, string en, string ru)
    {
        // The same token gets both the English and the Russian text, so a later call with the same
        // token supplies the words for both.
        Localization.instance.Add("English", token, en);
        Localization.instance.Add("Russian", token, ru);
    }

    private static Sprite Icon(string name)
    {
        // The whole 1x1 rect of the shared texture, with the pivot at its centre.
        var sprite = Sprite.Create(blank, new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    private static CraftingStation Station(string key, string en, string ru)
    {
        var station = new GameObject(key).AddComponent<CraftingStation>();
        // The localized name token is "$piece_" plus the key, so "forge" gives "$piece_forge".
        station.m_name = "$piece_" + key;
        station.m_icon = Icon(key);
        Word(station.m_name, en, ru);
        stations[key] = station;
        return station;
    }

    /// <summary>An item's prefab: its data, icon and a model the size of a small thing, in the ObjectDB.</summary>
    private static ItemDrop.ItemData.SharedData Item(string prefab, string en, string ru, ItemType type, int stack = 1, float weight = 1f)
    {
        var go = new GameObject(prefab);
        go.transform.SetParent(prefabs, false);
        var model = new GameObject("model");
        model.transform.SetParent(go.transform, false);
        // A mesh with only bounds, 0.4 by 0.3 by 0.4 around the origin. Weapon later replaces
        // these bounds through Model.
        model.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = prefab, bounds = new Bounds(Vector3.zero, new Vector3(0.4f, 0.3f, 0.4f)) };
        model.AddComponent<MeshRenderer>();
        var drop = go.AddComponent<ItemDrop>();
        // The item's data points back to its own prefab.
        drop.m_itemData.m_dropPrefab = go;
        var shared = drop.m_itemData.m_shared;
        // Token from the lower-cased prefab name: "SurtlingCore" gives "$item_surtlingcore". Word
        // must run after this line, which sets the token.
        shared.m_name = "$item_" + prefab.ToLowerInvariant();
        shared.m_itemType = type;
        shared.m_maxStackSize = stack;
        shared.m_weight = weight;
        shared.m_icons = new[] { Icon(prefab) };
        Word(shared.m_name, en, ru);
        items[prefab] = drop;
        ObjectDB.instance.m_items.Add(go);
        return shared;
    }

    /// <summary>An item with its description and its recipe at a station (null: by hand) from a level.</summary>
    private static ItemDrop.ItemData.SharedData Made(string prefab, string en, string ru, ItemType type, string about, string aboutRu,
        CraftingStation station, int level, params (string item, int amount, int perLevel)[] needs)
    {
        var shared = Item(prefab, en, ru, type);
        // The description token follows the name token: "Club" gives "$item_club_description".
        shared.m_description = shared.m_name + "_description";
        Word(shared.m_description, about, aboutRu);
        var recipe = ScriptableObject.CreateInstance<Recipe>();
        recipe.name = "Recipe_" + prefab;
        // The items map has to hold the prefab already, and it does because Item ran two lines
        // earlier.
        recipe.m_item = items[prefab];
        recipe.m_craftingStation = station;
        recipe.m_minStationLevel = level;
        // Each (item, amount, perLevel) triple becomes a requirement through Req, in the given
        // order. Every named item must already exist at this point.
        recipe.m_resources = System.Array.ConvertAll(needs, n => Req(n.item, n.amount, n.perLevel));
        ObjectDB.instance.m_recipes.Add(recipe);
        return shared;
    }

    /// <summary>
    /// The amount is what quality 1 takes, and perLevel is added for each quality up; the club's
    /// wood is 6, then 3 more per quality.
    /// </summary>
    private static Piece.Requirement Req(string item, int amount, int perLevel) =>
        new() { m_resItem = items[item], m_amount = amount, m_amountPerLevel = perLevel };

    /// <summary>
    /// First recipe whose item is this prefab's ItemDrop, compared by reference; null when there is
    /// none.
    /// </summary>
    private static Recipe Recipe(string prefab) => ObjectDB.instance.m_recipes.Find(r => r.m_item == items[prefab]);

    /// <summary>A long thing (a blade, a haft) to the preview, that wears and hits harder a quality up.</summary>
    private static void Weapon(ItemDrop.ItemData.SharedData shared, Skills.SkillType skill, float damage, int maxQuality)
    {
        shared.m_skillType = skill;
        shared.m_damage = damage;
        // Every weapon gains a fixed 6 damage per quality level, whatever its base damage.
        shared.m_damagePerLevel = 6f;
        shared.m_maxQuality = maxQuality;
        shared.m_useDurability = true;
        // A long, thin box centred 0.5 up, spanning y from -0.1 to 1.1. Model finds the prefab
        // through ObjectDB, so this works only for data that Item has already registered.
        Model(shared).bounds = new Bounds(new Vector3(0f, 0.5f, 0f), new Vector3(0.1f, 1.2f, 0.15f));
    }

    private static void Armour(ItemDrop.ItemData.SharedData shared, float armour, int maxQuality)
    {
        shared.m_armor = armour;
        // Every piece of armour gains a fixed 2 armour per quality level.
        shared.m_armorPerLevel = 2f;
        shared.m_maxQuality = maxQuality;
        shared.m_useDurability = true;
    }

    private static Mesh Model(ItemDrop.ItemData.SharedData shared) =>
        ObjectDB.instance.m_items.Find(g => g.GetComponent<ItemDrop>().m_itemData.m_shared == shared).GetComponentInChildren<MeshFilter>(true).sharedMesh;

    private static ItemDrop.ItemData Hold(string prefab, int x, int y, int count = 1)
    {
        // The player gets a clone of the prefab's data rather than the prefab's own ItemData. Its
        // durability is set to the quality-1 maximum before it goes into slot (x, y).
        var item = items[prefab].m_itemData.Clone();
        item.m_durability = item.GetMaxDurability(1);
        Player.m_localPlayer.GetInventory().AddItem(item, count, x, y);
        // The item is returned so callers can adjust it after it has been added, as with the
        // equipped club and the worn helmet.
        return item;
    }
}
