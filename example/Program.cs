// The start: the host's part of a run and no more. It loads CraftMenu through the BepInEx stand-in (and
// VNEI's and AzuCraftyBoxes' stand-ins when asked), sets up a small world in the game stand-in, runs the
// game's frames and carries out a player's commands, one a line, from standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;

namespace Example;

internal static class Program
{
    private const float Dt = 1f / 60f;
    /// <summary>The field that has the keyboard.</summary>
    private static TMP_InputField focusedField;

    private static int Main(string[] args)
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        int chestsArg = Array.IndexOf(args, "--chests");
        if (args.Contains("--vnei")) Chainloader.Load(Assembly.Load("VNEI").GetType("VNEI.Plugin"));
        Chainloader.Load(typeof(CraftMenu.Plugin));
        if (chestsArg >= 0) Chainloader.Load(Assembly.Load("AzuCraftyBoxes").GetType("AzuCraftyBoxes.Plugin"));
        if (args.Contains("--look"))
        {
            // Another mod that supplies the window's look: it is handed the window's root, and tints the title and the gold parts.
            CraftMenu.UiLook.WindowCreated += root => Console.WriteLine("[look] window created: " + root.name);
            CraftMenu.UiLook.Color = role => role is "title" or "gold" ? new Color(0.9f, 0.2f, 0.2f) : default;
        }
        World.Build(chestsArg >= 0 && chestsArg + 1 < args.Length ? args[chestsArg + 1] : null);
        Run(8);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            try { Command(line); }
            catch (Exception e) { Console.WriteLine("cannot: " + e.Message); }
        }
        return 0;
    }

    /// <summary>The game's frames; a pressed button lasts one.</summary>
    private static void Run(int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            Host.Frame(Dt);
            ZInput.Pressed.Clear();
        }
    }

    private static void Command(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string rest = line.Substring(words[0].Length).Trim();
        switch (words[0])
        {
            case "open": World.Open(words.Length > 1 ? words[1] : null, words.Length > 2 ? int.Parse(words[2]) : 1); break;
            case "close": InventoryGui.instance.Hide(); break;
            case "click":
            case "doubleclick":
            {
                var part = Part(rest);
                if (part == null) return;
                Host.Click(part);
                // A double click is the second click of two, as Unity counts them.
                if (words[0] == "doubleclick") Host.Click(part, 2);
                break;
            }
            case "type":
            {
                // The path is the shortest start of the line that names a part; the rest is typed.
                int cut = Enumerable.Range(1, words.Length - 1).FirstOrDefault(n => Resolve(string.Join(" ", words.Skip(1).Take(n))) != null);
                var part = cut > 0 ? Part(string.Join(" ", words.Skip(1).Take(cut))) : Part(rest);
                var field = part != null ? part.GetComponent<TMP_InputField>() : null;
                if (part == null) return;
                if (field == null) { Console.WriteLine("cannot: no field there"); return; }
                if (focusedField != null && focusedField != field) focusedField.DeactivateInputField();
                focusedField = field;
                field.ActivateInputField();
                string typed = string.Join(" ", words.Skip(1 + cut));
                // No text: the field is emptied, as selecting all and deleting does.
                if (typed.Length == 0) field.text = ""; else field.Type(typed);
                break;
            }
            case "enter":
                if (focusedField == null) { Console.WriteLine("cannot: no field has the keyboard"); return; }
                focusedField.DeactivateInputField();
                focusedField = null;
                break;
            case "key":
                ZInput.Pressed.Add(rest);
                break;
            case "hold":
            case "release":
            {
                bool hold = words[0] == "hold";
                if (Enum.TryParse(rest, out KeyCode key)) { if (hold) Input.Held.Add(key); else Input.Held.Remove(key); }
                else if (hold) ZInput.Held.Add(rest);
                else ZInput.Held.Remove(rest);
                break;
            }
            case "drag":
            {
                var part = Part(string.Join(" ", words.Skip(1).Take(words.Length - 3)));
                if (part == null) return;
                Host.Enter(part);
                Host.Drag(part, new Vector2(float.Parse(words[^2]), float.Parse(words[^1])));
                Host.Exit(part);
                break;
            }
            case "wheel":
            {
                var part = Part(string.Join(" ", words.Skip(1).Take(words.Length - 2)));
                if (part == null) return;
                var delta = new Vector2(0f, float.Parse(words[^1]));
                Input.mousePosition = Centre((RectTransform)part.transform);
                Input.mouseScrollDelta = delta;
                Host.Scroll(part, delta);
                break;
            }
            case "wait": Run(Mathf.RoundToInt(float.Parse(rest) / Dt)); break;
            case "global": ZoneSystem.instance.m_globalKeys.Add(Enum.Parse<GlobalKeys>(rest)); break;
            case "give": World.Give(words[1], words.Length > 2 ? int.Parse(words[2]) : 1, words.Length > 3 ? int.Parse(words[3]) : 1); break;
            case "set":
            {
                var entry = Setting(words[1]);
                if (entry == null) return;
                entry.SetSerializedValue(rest.Substring(words[1].Length).Trim());
                break;
            }
            case "drawer":
            {
                var entry = Setting(words[1]);
                if (entry == null) return;
                var drawerTag = entry.Description.Tags.FirstOrDefault(t => t?.GetType().GetField("CustomDrawer") != null);
                if (drawerTag == null) { Console.WriteLine("cannot: " + words[1] + " has no drawer of its own"); return; }
                string text = rest.Substring(words[1].Length).Trim();
                GUILayout.Pressed = text == "default";
                GUILayout.Typed = text == "default" ? null : text;
                ((Action<ConfigEntryBase>)drawerTag.GetType().GetField("CustomDrawer").GetValue(drawerTag))(entry);
                GUILayout.Pressed = false;
                GUILayout.Typed = null;
                break;
            }
            case "language": Localization.instance.SetLanguage(rest); break;
            case "screen": View.Print(); return;
            default: Console.WriteLine("cannot: no such command " + words[0]); return;
        }
        Run(8);
    }

    private static ConfigEntryBase Setting(string name)
    {
        int dot = name.IndexOf('.');
        var entry = dot > 0 ? Chainloader.PluginInfos[CraftMenu.Plugin.Guid].Instance.Config[name.Substring(0, dot), name.Substring(dot + 1)] : null;
        if (entry == null) Console.WriteLine("cannot: no setting " + name);
        return entry;
    }

    /// <summary>The part at a path, when it is on the screen; else why not.</summary>
    private static GameObject Part(string path)
    {
        var t = Resolve(path);
        if (t == null) Console.WriteLine("cannot: no part " + path);
        else if (!View.Visible(t)) Console.WriteLine("cannot: " + path + " is hidden");
        else return t.gameObject;
        return null;
    }

    /// <summary>
    /// Names below the window's root, or from the game's top objects when the path begins with "/";
    /// NAME#N is the Nth of the active siblings of that name.
    /// </summary>
    internal static Transform Resolve(string path)
    {
        IEnumerable<Transform> level = path.StartsWith("/") ? Host.Roots.Select(g => g.transform) : Children(View.WindowRoot());
        Transform at = null;
        foreach (string part in path.TrimStart('/').Split('/'))
        {
            int hash = part.LastIndexOf('#'), n = 0;
            string name = hash > 0 && int.TryParse(part.Substring(hash + 1), out n) ? part.Substring(0, hash) : part;
            at = level.Where(t => t.name == name && t.gameObject.activeSelf).Skip(n).FirstOrDefault();
            if (at == null) return null;
            level = Children(at);
        }
        return at;
    }

    internal static IEnumerable<Transform> Children(Transform t) =>
        t == null ? Enumerable.Empty<Transform>() : Enumerable.Range(0, t.childCount).Select(t.GetChild);

    internal static Vector3 Centre(RectTransform rt)
    {
        var corners = new Vector3[4];
        rt.GetWorldCorners(corners);
        return (corners[0] + corners[2]) / 2f;
    }
}
