// The host's screen: what shows in the game's crafting frame, printed as a person would read it.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example;

internal static class View
{
    /// <summary>The window's root under the game's frame, while there is one.</summary>
    internal static Transform WindowRoot() =>
        Program.Children(InventoryGui.instance.m_crafting).LastOrDefault(t => t.name == "CraftMenu" && t.gameObject.activeSelf);

    /// <summary>Active, and under no canvas group at alpha 0.</summary>
    internal static bool Visible(Transform t)
    {
        if (!t.gameObject.activeInHierarchy) return false;
        for (; t != null; t = t.parent)
        {
            var group = t.GetComponent<CanvasGroup>();
            if (group != null && group.alpha <= 0f) return false;
        }
        return true;
    }

    /// <summary>
    /// Where the window and the character's strip stand, every visible text, picture and button of
    /// the crafting frame (and of the variant dialog when it shows), then the inventory.
    /// </summary>
    internal static void Print()
    {
        var gui = InventoryGui.instance;
        if (!InventoryGui.IsVisible()) Console.WriteLine("(the inventory is closed)");
        else
        {
            var root = WindowRoot();
            if (root != null && Visible(root)) Console.WriteLine("window: " + Box(root));
            var strip = gui.m_infoPanel;
            Console.WriteLine(Visible(strip) ? "strip: " + Box(strip.Find("Bkg") ?? strip) : "strip: hidden");
            Walk(gui.m_crafting, root);
            var dialog = gui.m_variantDialog != null ? gui.m_variantDialog.transform : null;
            if (dialog != null && Visible(dialog)) Walk(dialog, root);
        }
        var player = Player.m_localPlayer;
        Console.WriteLine("inventory:");
        foreach (var item in player.GetInventory().GetAllItems().OrderBy(i => i.m_gridPos.y).ThenBy(i => i.m_gridPos.x))
            Console.WriteLine($"  ({item.m_gridPos.x},{item.m_gridPos.y}) {Item(item)}");
        var ground = Host.Roots.Select(g => g.GetComponent<ItemDrop>()).Where(d => d != null && d.gameObject.activeSelf).ToList();
        if (ground.Count > 0) Console.WriteLine("on the ground: " + string.Join(", ", ground.Select(d => Item(d.m_itemData))));
    }

    private static string Item(ItemDrop.ItemData item)
    {
        string text = (item.m_dropPrefab != null ? item.m_dropPrefab.name : Localization.instance.Localize(item.m_shared.m_name))
            + (item.m_stack > 1 ? " x" + item.m_stack : "") + " q" + item.m_quality;
        if (item.m_variant > 0) text += " v" + item.m_variant;
        if (item.m_shared.m_useDurability && item.m_durability < item.GetMaxDurability(item.m_quality))
            text += $" worn {item.m_durability:0}/{item.GetMaxDurability(item.m_quality):0}";
        return item.m_equipped ? text + " equipped" : text;
    }

    private static void Walk(Transform t, Transform root)
    {
        if (!Visible(t)) return;
        string path = PathOf(t, root);
        var text = t.GetComponent<TMP_Text>();
        if (text != null && text.enabled && !string.IsNullOrWhiteSpace(text.text))
            Console.WriteLine($"{path}: \"{Regex.Replace(text.text, "<[^>]*>", "").Trim().Replace("\n", " / ")}\"{Hue(text.color)}");
        var image = t.GetComponent<Image>();
        if (image != null && image.enabled && image.type == Image.Type.Simple && image.sprite != null && image.color.a > 0f)
            Console.WriteLine($"{path} [{image.sprite.name}]");
        var raw = t.GetComponent<RawImage>();
        if (raw != null && raw.enabled && raw.texture != null) Console.WriteLine($"{path} [{raw.texture.name}]");
        var button = t.GetComponent<Button>();
        if (button != null && button.enabled)
        {
            var tip = t.GetComponent<UITooltip>();
            Console.WriteLine($"{path} ({(button.IsInteractable() ? "button" : "button, off")})"
                + (tip != null && !string.IsNullOrEmpty(tip.m_text) ? $" \"{tip.m_text}\"" : ""));
        }
        // A scroll area whose content is larger than its view: how far it is scrolled, of how much.
        var scroll = t.GetComponent<ScrollRect>();
        if (scroll != null && scroll.content != null && scroll.viewport != null)
        {
            var room = scroll.content.rect.size - scroll.viewport.rect.size;
            float at = scroll.vertical ? scroll.verticalNormalizedPosition : scroll.horizontalNormalizedPosition;
            if ((scroll.vertical ? room.y : room.x) > 0f)
                Console.WriteLine($"{path} (scroll {Math.Abs(at):0.00} of {(scroll.vertical ? room.y : room.x):0})");
        }
        foreach (var child in Program.Children(t)) Walk(child, root);
    }

    /// <summary>The two colours a person reads a meaning into.</summary>
    private static string Hue(Color c) => c.r > 2f * c.g ? " (red)" : c.g > 1.3f * c.r && c.g > 1.3f * c.b ? " (green)" : "";

    /// <summary>Below the window's root, or from the top objects; NAME#N where siblings share a name.</summary>
    private static string PathOf(Transform t, Transform root)
    {
        string path = "";
        for (; t != null && t != root; t = t.parent)
        {
            var same = Program.Children(t.parent).Where(s => s.name == t.name && s.gameObject.activeSelf).ToList();
            path = "/" + t.name + (t.parent != null && same.Count > 1 ? "#" + same.IndexOf(t) : "") + path;
        }
        return root != null && t == root ? path.TrimStart('/') : path;
    }

    private static string Box(Transform t)
    {
        var corners = new Vector3[4];
        ((RectTransform)t).GetWorldCorners(corners);
        return $"x {corners[0].x:0}..{corners[2].x:0}, y {corners[0].y:0}..{corners[2].y:0}";
    }
}
