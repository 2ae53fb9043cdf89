// Stand-in for the game's own Localization: each language's words, and $tokens replaced in a text. Not the game's code.
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class Localization
{
    // Made here, once; the host picks the language (SetLanguage) and adds its world's words (Add).
    public static readonly Localization instance = new();

    private static readonly Regex Token = new(@"\$[A-Za-z0-9_]+");
    private readonly Dictionary<string, Dictionary<string, string>> words = new();
    private string language = "English";

    private Localization()
    {
        // key, English, Russian: the words this stand-in and the plug-in ask for
        string[] table =
        {
            "inventory_craft", "Craft", "Создать",
            "inventory_upgrade", "Upgrade", "Улучшить",
            "inventory_level", "Level", "Уровень",
            "inventory_skills", "Skills", "Навыки",
            "inventory_trophies", "Trophies", "Трофеи",
            "inventory_maxquality", "The item is at its highest quality", "У предмета наивысшее качество",
            "inventory_full", "Inventory full", "Инвентарь полон",
            "inventory_needspace", "More free slots are needed", "Нужно больше свободных ячеек",
            "inventory_craftingprog", "Crafting...", "Создание...",
            "inventory_onlyoneingredient", "Only one of the ingredients is needed", "Нужен только один из ресурсов",
            "msg_missingstation", "A crafting station is needed", "Нужна станция ремесла",
            "msg_missingrequirement", "Missing requirements", "Не хватает ресурсов",
            "msg_repaired", "Repaired", "Починено",
            "item_weight", "Weight", "Вес",
            "item_quality", "Quality", "Качество",
            "item_durability", "Durability", "Прочность",
            "item_damage", "Damage", "Урон",
            "item_armor", "Armor", "Броня",
            "item_food_health", "Health", "Здоровье",
            "item_food_stamina", "Stamina", "Выносливость",
            "item_food_eitr", "Eitr", "Эйтр",
            "item_setname", "Set", "Комплект",
            "item_setpieces", "Set pieces", "Частей комплекта",
        };
        for (int i = 0; i < table.Length; i += 3)
        {
            Add("English", table[i], table[i + 1]);
            Add("Russian", table[i], table[i + 2]);
        }
    }

    public string GetSelectedLanguage() => language;

    public void SetLanguage(string name) => language = name;

    // A word of a language; the key with or without its '$'.
    public void Add(string language, string key, string text)
    {
        if (!words.TryGetValue(language, out var table)) words[language] = table = new();
        table[key.TrimStart('$')] = text;
    }

    // Each $token from the selected language, else from English; an unknown token stays as it is.
    public string Localize(string text) =>
        Token.Replace(text ?? "", m => Word(language, m.Value) ?? Word("English", m.Value) ?? m.Value);

    private string Word(string lang, string token) =>
        words.TryGetValue(lang, out var table) && table.TryGetValue(token.Substring(1), out string word) ? word : null;
}
