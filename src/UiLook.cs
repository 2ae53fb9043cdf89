using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

namespace CraftMenu
{
    // Hooks through which the look of the mod's windows can be supplied from
    // outside.
    public static class UiLook
    {
        public static Func<string, Texture2D> Texture;     // by the name of a texture
        public static Func<string, RectOffset> Border;
        public static Func<string, RectOffset> Overflow;
        public static Func<string, Sprite> Sprite;         // by the name of a sprite
        public static Action<Image, string> Style;
        // raised with every window the mod builds
        public static event Action<RectTransform> WindowCreated;

        /// <summary>
        /// A handler that throws stops the later handlers and the exception reaches the caller.
        /// </summary>
        internal static void Created(RectTransform root) { WindowCreated?.Invoke(root); }
        public static Func<Transform, Vector2, string, RectTransform> NewPanel;
        public static Func<Transform, string, string, Button> NewButton;
        public static Func<Transform, string, float, RectTransform> NewDivider;
        // the colour of one of the roles the mod tints, by its name
        public static Func<string, Color> Color;

        // The colour for a role, or `own` when none is given.
        internal static Color Tint(string role, Color own)
        {
            if (Color == null) return own;
            // A colour with alpha 0, default(Color) included, counts as none given; a hook that
            // throws also falls back to `own`.
            try { var c = Color(role); return c.a > 0 ? c : own; }
            catch { return own; }
        }

        public static Font Font;
        public static Font BoldFont;
        public static int Version;
    }
}
