/*
 * Loads a sprite atlas and a wood texture, either from a skin folder on disk or from resources
 * embedded in the assembly, and slices the atlas into named sprites described by a tab-separated
 * table. Panel, Icon and Button put those sprites onto UI images and buttons by name. When
 * GameLook is on, pieces with the same names are first taken from the game's InventoryGui and
 * cached in the game dictionary, and they take precedence over the atlas. Ensure loads the atlas
 * once, until Clear resets everything. Forget drops only the game pieces, so they are rebuilt from
 * the next inventory window.
 */
using System.IO;
using System.Reflection;
using UnityEngine;

namespace CraftMenu;

/// <summary>
/// The window's look: sliced sprites from a bundled atlas (atlas.png with
/// its atlas.tsv table, and wood.png), which a `skin` folder under the
/// plugin folder replaces, or, in the game look, pieces taken from the
/// game's own inventory window.
/// </summary>
internal static class Skin
{
    /// <summary>
    /// While this is null, Present is false and Panel falls back to flat plates.
    /// </summary>
    private static Texture2D atlas;
    private static Texture2D wood;
    private static Sprite woodSprite;
    /// <summary>
    /// This is set before any loading, so a failed load is not retried until Clear resets it.
    /// </summary>
    private static bool loaded;
    /// <summary>
    /// This stays null until GameSetup finds an InventoryGui, so a call made before the window
    /// exists retries later.
    /// </summary>
    private static System.Collections.Generic.Dictionary<string, Piece> game;
    /// <summary>
    /// Keyed by the first column of atlas.tsv and matched case-insensitively, so "Slot_Normal"
    /// finds "slot_normal".
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<string, Sprite> sprites =
        new System.Collections.Generic.Dictionary<string, Sprite>(System.StringComparer.OrdinalIgnoreCase);

    public static bool Present => atlas != null;

    /// <summary>
    /// Pixels-per-unit multiplier for the sliced atlas pieces.
    /// </summary>
    public static float Multiplier = 1f;

    // ------------------------------------------------------------------

    private static string Folder()
    {
        // A replacement skin may sit in CraftMenu/skin or in skin under the plugin folder.
        foreach (string folder in new[]
        {
            Path.Combine(Path.Combine(Plugin.Folder, "CraftMenu"), "skin"),
            Path.Combine(Plugin.Folder, "skin")
        })
        {
            // A folder counts only if it holds atlas.png, and the first matching candidate wins
            // over the one after it.
            if (File.Exists(Path.Combine(folder, "atlas.png"))) return folder;
        }
        return null;
    }

    /// <summary>
    /// With a folder, files are read only from disk and a missing file gives null. Only when the
    /// folder is null is the embedded resource "CraftMenu.skin." plus the name used.
    /// </summary>
    private static byte[] Bytes(string folder, string name)
    {
        if (folder != null)
        {
            string path = Path.Combine(folder, name);
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }
        using var s = typeof(Skin).Assembly.GetManifestResourceStream("CraftMenu.skin." + name);
        if (s == null) return null;
        byte[] b = new byte[s.Length];
        for (int n = 0; n < b.Length;)
        {
            // Read may return fewer bytes than asked, so this loops until the buffer is full or
            // the stream returns nothing.
            int r = s.Read(b, n, b.Length - n);
            if (r <= 0) break;
            n += r;
        }
        return b;
    }

    private static Texture2D Load(byte[] bytes, string name, bool mipmaps)
    {
        if (bytes == null) return null;
        // The 2x2 size is only a starting size; LoadImage resizes the texture to the decoded
        // image.
        var tex = new Texture2D(2, 2, TextureFormat.RGBA32, mipmaps) { name = "CraftMenu " + name };
        // If the bytes are not a decodable image, the texture is destroyed here and the caller
        // sees null.
        if (!ImageConversion.LoadImage(tex, bytes)) { Object.Destroy(tex); return null; }
        tex.filterMode = FilterMode.Bilinear;
        return tex;
    }

    public static void Ensure()
    {
        if (loaded) return;
        loaded = true;
        string folder = Folder();
        try
        {
            atlas = Load(Bytes(folder, "atlas.png"), "atlas", false);
            byte[] lines = Bytes(folder, "atlas.tsv");
            // Without its table the atlas cannot be sliced, so it is dropped and Present stays
            // false.
            if (atlas == null || lines == null) { Plugin.Warn("skin: no atlas, the window uses the game's panels"); if (atlas != null) Object.Destroy(atlas); atlas = null; return; }
            atlas.wrapMode = TextureWrapMode.Clamp;
            foreach (string line in System.Text.Encoding.UTF8.GetString(lines).Split('\n'))
            {
                if (line.StartsWith("#") || line.Trim().Length == 0) continue;
                // Columns are name, rect x, y, width, height and border left, bottom, right, top,
                // in atlas pixels. For example, "slot_normal 0 64 32 32 8 8 8 8" gives a 32x32
                // sprite at (0,64) with 8-pixel borders. Rows with fewer than nine columns are
                // skipped, and extra columns are ignored.
                string[] c = line.TrimEnd('\r').Split('\t');
                if (c.Length < 9) continue;
                var rect = new Rect(F(c[1]), F(c[2]), F(c[3]), F(c[4]));
                var border = new Vector4(F(c[5]), F(c[6]), F(c[7]), F(c[8]));
                // FullRect meshes and the border are what let Image.Type.Sliced stretch the middle
                // while keeping the corners.
                Sprite sp = Sprite.Create(atlas, rect, new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, border);
                sp.name = "CraftMenu " + c[0];
                sprites[c[0]] = sp;
            }
            // The wood texture gets mipmaps and Repeat wrapping so it can be tiled.
            wood = Load(Bytes(folder, "wood.png"), "wood", true);
            if (wood != null)
            {
                wood.wrapMode = TextureWrapMode.Repeat;
                woodSprite = Sprite.Create(wood, new Rect(0, 0, wood.width, wood.height), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect);
                woodSprite.name = "CraftMenu wood";
            }
            Plugin.Log(string.Format("skin: {0} sprites from {1}", sprites.Count, folder ?? "the DLL"));
        }
        catch (System.Exception e) { Plugin.Warn("skin: " + e.Message); }
    }

    /// <summary>
    /// The invariant culture makes "0.5" parse the same under any locale. A malformed number
    /// throws, and the catch in Ensure ends loading there, keeping the sprites made before it but
    /// without the wood texture.
    /// </summary>
    private static float F(string s) => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// In the game look a name found among the game pieces wins. Any other name falls through to
    /// the atlas.
    /// </summary>
    public static Sprite Get(string name)
    {
        if (name == null) return null;
        if (GameLook) { GameSetup(); if (game != null && game.TryGetValue(name, out Piece p)) return p.Sprite; }
        Ensure();
        return sprites.TryGetValue(name, out Sprite s) ? s : null;
    }
    public static Sprite Wood { get { Ensure(); return woodSprite; } }

    /// <summary>
    /// Only a Look value of 1 selects the game look; any other value, or a missing setting, uses
    /// the atlas.
    /// </summary>
    public static bool GameLook => Plugin.Look != null && Plugin.Look.Value == 1;

    // ------------------------------------------------------------------
    //   The game's own look
    //
    // GameLook replaces the pieces the window draws with ones taken from
    // the game's inventory window, under the same names, with their own
    // colours and materials.
    // ------------------------------------------------------------------

    private sealed class Piece { internal Sprite Sprite; internal Color Color = Color.white; internal Material Material; }

    /// <summary>
    /// A null sprite adds nothing, so that name keeps falling back to the atlas. A repeated name
    /// overwrites the earlier piece.
    /// </summary>
    internal static void AddPiece(string n, Sprite s, Color c, Material m = null)
    { if (s != null) game[n] = new Piece { Sprite = s, Color = c, Material = m }; }

    /// <summary>
    /// Only the colour and material change here; the sprite set by the caller is kept.
    /// </summary>
    public static void Tint(UnityEngine.UI.Image img, string name)
    {
        if (img == null || !GameLook) return;
        GameSetup();
        if (game != null && game.TryGetValue(name, out Piece p))
        { img.color = p.Color; img.material = p.Material; img.pixelsPerUnitMultiplier = 1f; }
    }

    private static void GameSetup()
    {
        if (game != null) return;
        game = new System.Collections.Generic.Dictionary<string, Piece>();
        InventoryGui gui = InventoryGui.instance;
        // Before the inventory window exists nothing can be borrowed, so the cache is reset to
        // null for a retry.
        if (gui == null) { game = null; return; }
        try
        {
            UnityEngine.UI.Image outer = gui.m_crafting.transform.Find("Bkg")?.GetComponent<UnityEngine.UI.Image>();
            if (outer != null) AddPiece("panel_outer", outer.sprite, outer.color, outer.material);
            UnityEngine.UI.Image inset = gui.m_recipeDecription.transform.parent.GetComponent<UnityEngine.UI.Image>();
            if (inset != null)
            {
                AddPiece("panel_inset", inset.sprite, inset.color, inset.material);
                AddPiece("card_panel", inset.sprite, inset.color, inset.material);
                AddPiece("toolbar", inset.sprite, inset.color, inset.material);
                AddPiece("tooltip", inset.sprite, inset.color, inset.material);
                AddPiece("header_plain", inset.sprite, inset.color, inset.material);
                // These two share the inset sprite but are drawn as translucent black, giving
                // darker wells inside the panels.
                AddPiece("slot_normal", inset.sprite, new Color(0, 0, 0, 0.6f), inset.material);
                AddPiece("req_cell", inset.sprite, new Color(0, 0, 0, 0.55f), inset.material);
            }
            UnityEngine.UI.Image slot = gui.m_playerGrid != null && gui.m_playerGrid.m_elementPrefab != null
                ? gui.m_playerGrid.m_elementPrefab.transform.Find("selected")?.GetComponent<UnityEngine.UI.Image>() : null;
            if (slot != null)
            {
                AddPiece("slot_selected", slot.sprite, slot.color, slot.material);
                // Hover is the selected frame at half alpha.
                AddPiece("slot_hover", slot.sprite, new Color(slot.color.r, slot.color.g, slot.color.b, 0.5f), slot.material);
                AddPiece("category_selected", slot.sprite, slot.color, slot.material);
            }
            UnityEngine.UI.Button button = gui.m_craftButton;
            if (button != null && button.image != null)
            {
                var ss = button.spriteState;
                // When the game's button has no highlighted sprite, the hover pieces reuse its
                // normal sprite.
                Sprite hov = ss.highlightedSprite != null ? ss.highlightedSprite : button.image.sprite;
                foreach (string a in new[] { "utility_normal", "button_normal", "dropdown", "checkbox_empty" })
                    AddPiece(a, button.image.sprite, button.image.color, button.image.material);
                foreach (string a in new[] { "utility_selected", "button_selected" })
                    AddPiece(a, hov, button.image.color, button.image.material);
                AddPiece("button_pressed", ss.pressedSprite != null ? ss.pressedSprite : hov, button.image.color, button.image.material);
            }
            UnityEngine.UI.Button tab = gui.m_tabCraft;
            if (tab != null && tab.image != null)
            {
                var ss = tab.spriteState;
                AddPiece("tab_normal", tab.image.sprite, tab.image.color, tab.image.material);
                // This prefers the disabled sprite and otherwise takes the pressed one. If both
                // are null, AddPiece skips tab_selected.
                AddPiece("tab_selected", ss.disabledSprite != null ? ss.disabledSprite : ss.pressedSprite, tab.image.color, tab.image.material);
                AddPiece("tab_hover", ss.highlightedSprite != null ? ss.highlightedSprite : tab.image.sprite, tab.image.color, tab.image.material);
            }
            UnityEngine.UI.Image input = TextInput.instance != null && TextInput.instance.m_inputField != null
                ? TextInput.instance.m_inputField.image : null;
            if (input != null) AddPiece("input", input.sprite, input.color, input.material);
        }
        catch (System.Exception e) { Plugin.Warn("game look: " + e.Message); }
        // After an exception partway through, the pieces added before it are kept and counted
        // here.
        Plugin.Log(string.Format("game look: {0} pieces", game.Count));
    }

    // ------------------------------------------------------------------

    /// <summary>
    /// The pieces the game look knows; any other name gets a clear flat panel there.
    /// </summary>
    private static readonly string[] Drawn = { "panel_outer", "panel_inset", "card_panel", "toolbar", "tooltip",
        "header_plain", "slot_normal", "slot_selected", "slot_hover", "req_cell", "category_selected",
        "utility_normal", "utility_selected", "button_normal", "button_selected", "button_pressed",
        "dropdown", "checkbox_empty", "tab_normal", "tab_selected", "tab_hover", "input" };

    /// <summary>
    /// The order of precedence is a game piece, then, in the game look, a transparent plate for a
    /// name outside Drawn, then the atlas sprite, and last the flat sprite in the fallback colour.
    /// A name in Drawn that the game did not supply falls through to the atlas.
    /// </summary>
    public static UnityEngine.UI.Image Panel(GameObject go, string name, Color fallback)
    {
        var img = go.GetComponent<UnityEngine.UI.Image>();
        if (img == null) img = go.AddComponent<UnityEngine.UI.Image>();
        if (GameLook)
        {
            GameSetup();
            if (game != null && game.TryGetValue(name, out Piece g))
            {
                img.sprite = g.Sprite;
                img.type = UnityEngine.UI.Image.Type.Sliced;   // the game's own pieces are all 9-sliced
                img.color = g.Color;
                img.material = g.Material;
                return img;
            }
            // A piece the game has no counterpart for: a clear flat panel.
            if (System.Array.IndexOf(Drawn, name) < 0)
            {
                img.sprite = Window.FlatSprite();
                img.color = new Color(0, 0, 0, 0);
                return img;
            }
        }
        // The atlas piece, 9-sliced.
        Sprite s = Get(name);
        if (s != null)
        {
            img.sprite = s;
            img.type = UnityEngine.UI.Image.Type.Sliced;
            img.color = Color.white;
            // Multiplier scales the sliced borders. At 2, for example, an 8-pixel border is drawn
            // at half the size it has at 1.
            img.pixelsPerUnitMultiplier = Multiplier;
        }
        else
        {
            // Last resort: the flat plate.
            img.sprite = Window.FlatSprite();
            img.type = UnityEngine.UI.Image.Type.Sliced;
            img.color = fallback;
        }
        return img;
    }

    /// <summary>An icon image, hidden when the skin has no such sprite.</summary>
    public static UnityEngine.UI.Image Icon(GameObject go, string name)
    {
        // The component is reused if present, so calling this again on the same object only swaps
        // the sprite.
        var img = go.GetComponent<UnityEngine.UI.Image>();
        if (img == null) img = go.AddComponent<UnityEngine.UI.Image>();
        Sprite s = Get(name);
        img.sprite = s;
        img.type = UnityEngine.UI.Image.Type.Simple;
        img.preserveAspect = true;
        // Icons take no raycasts, so clicks go through to whatever lies beneath them.
        img.raycastTarget = false;
        img.enabled = s != null;
        return img;
    }

    /// <summary>
    /// If the normal sprite is missing, the button is left exactly as it was.
    /// </summary>
    public static void Button(UnityEngine.UI.Button b, string normal, string hover, string pressed)
    {
        Sprite n = Get(normal);
        if (n == null || b.image == null) return;
        b.image.sprite = n;
        b.image.type = UnityEngine.UI.Image.Type.Sliced;
        b.image.color = Color.white;
        b.image.pixelsPerUnitMultiplier = Multiplier;
        Tint(b.image, normal);   // in the game look the button takes the game's colour and material
        b.transition = UnityEngine.UI.Selectable.Transition.SpriteSwap;
        var ss = b.spriteState;
        // The fallbacks chain, so a missing hover sprite shows normal and a missing pressed sprite
        // shows whatever hover resolved to.
        ss.highlightedSprite = Get(hover) ?? n;
        ss.pressedSprite = Get(pressed) ?? ss.highlightedSprite;
        // Selected and disabled both show the normal sprite.
        ss.selectedSprite = n;
        ss.disabledSprite = n;
        b.spriteState = ss;
    }

    public static void Forget() { game = null; }

    /// <summary>
    /// Sprites are destroyed along with their textures, and loaded is reset so the next Ensure
    /// reads the skin again.
    /// </summary>
    public static void Clear()
    {
        foreach (Sprite s in sprites.Values) if (s != null) Object.Destroy(s);
        sprites.Clear();
        if (woodSprite != null) Object.Destroy(woodSprite);
        if (atlas != null) Object.Destroy(atlas);
        if (wood != null) Object.Destroy(wood);
        wood = null; atlas = null; woodSprite = null; loaded = false; game = null;
    }
}
