using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CraftMenu;

/// <summary>
/// What the window's parts share: its fonts, its palette, its scales and the lists of what it built.
/// </summary>
internal static partial class Window
{
    internal enum FontKind { Serif, Sans, Norse }

    // ----- the palette: parchment text, gold, the two requirement colours -----

    private static readonly Color Text = new(0.91f, 0.85f, 0.73f);
    private static readonly Color Muted = new(0.62f, 0.57f, 0.5f);
    private static readonly Color Bright = new(1f, 0.96f, 0.86f);
    private static readonly Color Quiet = new(0.78f, 0.72f, 0.62f);
    private static readonly Color Gold = new(0.96f, 0.76f, 0.36f);
    private static readonly Color Title = new(0.98f, 0.84f, 0.55f);
    private static readonly Color ItemName = new(1f, 0.9f, 0.68f);
    private static readonly Color Green = new(0.56f, 0.85f, 0.42f);
    private static readonly Color Red = new(0.93f, 0.36f, 0.3f);

    /// <summary>
    /// The interface's scale against its 760 by 1100 design, and the player's text size; Size sets both.
    /// </summary>
    private static float K = 1f, Tx = 1f;

    // ----- what the build made, so it can be written again or found again -----

    private static readonly List<(TMP_Text text, string ru, string en)> said = new();
    private static readonly List<(Button button, string ru, string en)> tips = new();
    private static readonly List<(Button button, string key)> categoryButtons = new();
    private static readonly List<Card> cards = new();
    private static readonly List<Req> reqs = new();

    /// <summary>
    /// One button a tab, in Recipes.Tab's order.
    /// </summary>
    private static readonly Button[] tabs = new Button[4];

    /// <summary>
    /// The tabs' labels and icons, in Recipes.Tab's order; a null ru marks the VNEI tab, which VNEI names.
    /// </summary>
    private static readonly (string ru, string en, string icon)[] TabNames =
    {
        ("Создать", "Craft", "tab_craft"),
        ("Улучшить", "Upgrade", "tab_upgrade"),
        ("Разобрать", "Dismantle", "tab_dismantle"),
        (null, null, "tab_vnei"),
    };

    /// <summary>
    /// The shift AlignStrip last wrote; NaN until it writes one.
    /// </summary>
    private static float shownShift = float.NaN;

    /// <summary>
    /// The time of each of BuildStep's six steps.
    /// </summary>
    private static readonly Stopwatch buildClock = new();
    private static readonly float[] buildMs = new float[6];

    /// <summary>
    /// The set's lines in the game's tooltip, which the card's set block shows instead.
    /// </summary>
    private static readonly Regex SetLine = new(@"\n*\$item_set\w*:[^\n]*");

    /// <summary>A cell of the grid, reused for whatever entry scrolls into its place.</summary>
    private sealed class Card
    {
        internal Button Button;
        internal Image Icon, Badge, Favourite;
        internal TMP_Text Name, Quality;
        internal Recipes.Entry Entry;
        internal bool Sel, List;
    }

    /// <summary>A requirement's cell on the card.</summary>
    private sealed class Req
    {
        internal GameObject Go;
        internal Image Icon;
        internal TMP_Text Name, Amount;
    }

    private static Button MakeButton(Transform parent, string name, string normal) =>
        MakeButton(parent, name, normal, null, null);

    private static Button MakeButton(Transform parent, string name, string normal, string hover, string pressed) =>
        MakeButton(parent, name, normal, hover, pressed, new Color(0f, 0f, 0f, 0.5f));
}
