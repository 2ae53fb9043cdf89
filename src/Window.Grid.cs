/*
 * Lays out and recycles the recipe grid: Fill sizes the scroll content from the shown recipe count
 * and column count, then Visible maps a small pool of cards onto the rows near the current scroll
 * position. EnsureCards grows that pool, Place positions a card's parts for list or tile layout,
 * and Bind writes one entry into a card, skipping the work when nothing relevant changed. Select
 * stores the chosen entry, points the game's recipe selection at it outside the dismantle tab,
 * resets the craft amount and redraws. The cards list, selected entry, columns and cell sizes are
 * shared by all of them.
 */
using BepInEx.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace CraftMenu
{
    internal static partial class Window
    {
        /// <summary>
        /// Only grows the pool and never removes cards, so after the viewport shrinks the extra
        /// cards stay alive and Visible simply hides them.
        /// </summary>
        private static void EnsureCards(int count)
        {
            while (cards.Count < count)
            {
                var c = new Card();
                c.Button = MakeButton(gridContent, "card", "slot_normal", "slot_hover", "slot_selected",
                    new Color(0f, 0f, 0f, 0.5f));
                var rt = (RectTransform)c.Button.transform;
                // Pivot and anchors sit at the top-left so the positions Visible computes (x
                // rightwards, negative y downwards) measure from the content's top-left corner.
                rt.pivot = rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);

                var iconRt = Rect(c.Button.transform, "icon");
                c.Icon = iconRt.gameObject.AddComponent<Image>();
                c.Icon.preserveAspect = true;
                c.Icon.raycastTarget = false;
                c.Icon.material = inv.m_recipeIcon != null ? inv.m_recipeIcon.material : null;

                c.Name = Label(c.Button.transform, "name", FontKind.Serif, 13f, TextAlignmentOptions.Center, Text, false, false);
                c.Name.textWrappingMode = TextWrappingModes.Normal;
                c.Name.overflowMode = TextOverflowModes.Ellipsis;
                c.Name.enableAutoSizing = true;
                c.Name.fontSizeMin = FT(9f);
                c.Name.fontSizeMax = FT(13f);

                var badgeRt = Rect(c.Button.transform, "badge");
                c.Badge = badgeRt.gameObject.AddComponent<Image>();
                c.Badge.preserveAspect = true;
                c.Badge.raycastTarget = false;

                var favRt = Rect(c.Button.transform, "favourite");
                c.Favourite = Skin.Icon(favRt.gameObject, "favorite");

                c.Quality = Label(c.Button.transform, "quality", FontKind.Sans, 14f,
                    TextAlignmentOptions.TopLeft, Gold, true, true);
                c.Quality.overflowMode = TextOverflowModes.Overflow;

                // Each card's listener captures its own pool index, so a click selects whatever
                // entry that card is showing at the moment.
                int index = cards.Count;
                c.Button.onClick.AddListener(() => Select(cards[index].Entry));
                cards.Add(c);
            }
        }

        private static void Place(Card c, bool list, Vector2 size)
        {
            var icon = c.Icon.rectTransform;
            var name = c.Name.rectTransform;
            var badge = c.Badge.rectTransform;
            var fav = c.Favourite.rectTransform;
            var quality = c.Quality.rectTransform;

            if (list)
            {
                // In list mode the icon is a square six scaled units shorter than the row, held at
                // the left edge.
                At(icon, new Vector2(0f, 0.5f), new Vector2(0f, 0.5f), S(6f), 0f, size.y - S(6f), size.y - S(6f));
                c.Name.alignment = TextAlignmentOptions.MidlineLeft;
                c.Name.textWrappingMode = TextWrappingModes.NoWrap;
                c.Name.fontSizeMax = FT(15f);
                // The name starts past the icon and leaves S(70) on the right for the badge and
                // favourite mark.
                Stretch(name, size.y + S(6f), 0f, S(70f), 0f);
                At(badge, new Vector2(1f, 0.5f), new Vector2(1f, 0.5f), -S(10f), 0f, S(24f), S(24f));
                At(fav, new Vector2(1f, 0.5f), new Vector2(1f, 0.5f), -S(38f), 0f, S(16f), S(16f));
                At(quality, new Vector2(0f, 0.5f), new Vector2(0f, 0.5f), S(40f), 0f, SG(20f), SG(20f));
                return;
            }

            // Name height is 30% of the remaining height, clamped between S(30) and S(40): with
            // nameExtra 0, size.y 150 and S leaving values unchanged, 45 clamps to 40, and the
            // icon then becomes min(width - 24, 150 - 40 - 16 = 94).
            float nameH = Mathf.Clamp((size.y - nameExtra) * 0.3f, S(30f), S(40f)) + nameExtra;
            float iconS = Mathf.Min(size.x - S(24f), size.y - nameH - S(16f));
            At(icon, new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), 0f, -S(8f), iconS, iconS);
            c.Name.alignment = TextAlignmentOptions.Center;
            c.Name.textWrappingMode = TextWrappingModes.Normal;
            c.Name.fontSizeMax = FT(13f);
            name.anchorMin = new Vector2(0f, 0f);
            name.anchorMax = new Vector2(1f, 0f);
            name.pivot = new Vector2(0.5f, 0f);
            name.anchoredPosition = new Vector2(0f, S(5f));
            name.sizeDelta = new Vector2(-S(8f), nameH);
            At(badge, new Vector2(1f, 1f), new Vector2(1f, 1f), -S(6f), -S(6f), S(22f), S(22f));
            At(fav, new Vector2(0f, 1f), new Vector2(0f, 1f), S(6f), -S(6f), S(16f), S(16f));
            At(quality, new Vector2(0f, 1f), new Vector2(0f, 1f), S(8f), -S(24f), S(60f), SG(20f));
        }

        private static void Fill()
        {
            var list = Recipes.Shown;
            // Max(1, columns) avoids dividing by zero; 10 recipes in 4 columns give 3 rows, and an
            // empty list gives height 0 instead of -cellGap.
            int rows = Mathf.CeilToInt((float)list.Count / Mathf.Max(1, columns));
            gridContent.sizeDelta = new Vector2(0f, Mathf.Max(0f, rows * (cellH + cellGap) - cellGap));
            // One-shot flag: the jump to the top and the velocity reset happen once, then the flag
            // is cleared.
            if (scrollToTop && gridScroll != null)
            {
                scrollToTop = false;
                gridContent.anchoredPosition = Vector2.zero;
                gridScroll.velocity = Vector2.zero;
            }
            Visible();
            total.text = Plugin.T("Всего рецептов: ", "Recipes: ") + list.Count;
        }

        // Only the cards of the first screen are made (the rest lazily, while scrolling), and
        // only the visible area plus a small margin is drawn.
        private static void Visible()
        {
            if (gridContent == null || columns <= 0) return;
            var list = Recipes.Shown;
            float pitch = cellH + cellGap;
            float viewportH = gridViewport.rect.height;
            // Drawing starts one row above the topmost visible row, and three extra rows are
            // drawn: scroll 250 with pitch 100 gives first row 1, and a 420-high viewport gives 5
            // + 3 = 8 rows.
            int firstRow = Mathf.Max(0, Mathf.FloorToInt(gridContent.anchoredPosition.y / pitch) - 1);
            int rowsOnScreen = Mathf.CeilToInt(viewportH / pitch) + 3;
            EnsureCards(rowsOnScreen * columns);
            bool asList = Plugin.ListView.Value;
            var size = new Vector2(cellW, cellH);

            for (int i = 0; i < cards.Count; i++)
            {
                var c = cards[i];
                // Card i shows entry firstRow * columns + i, so as the view scrolls the same cards
                // are moved down and re-bound rather than new ones being made.
                int index = firstRow * columns + i;
                bool visible = i < rowsOnScreen * columns && index < list.Count;
                if (c.Button.gameObject.activeSelf != visible) c.Button.gameObject.SetActive(visible);
                // Clearing Entry makes the next Bind of this card call Place again.
                if (!visible) { c.Entry = null; continue; }

                var rt = (RectTransform)c.Button.transform;
                int row = index / columns, col = index % columns;
                var pos = new Vector2(col * (cellW + cellGap), -row * pitch);
                // Position and size are written only when they differ, so unchanged cards cause no
                // layout update.
                if (rt.anchoredPosition != pos) rt.anchoredPosition = pos;
                if (rt.sizeDelta != size) rt.sizeDelta = size;
                Bind(c, list[index], asList, size);
            }
        }

        private static void Bind(Card c, Recipes.Entry e, bool asList, Vector2 size)
        {
            bool sel = e.Same(selected);
            // Returns early when the card already shows this exact entry with the same selection
            // state and view mode.
            if (ReferenceEquals(c.Entry, e) && c.Sel == sel && c.List == asList) return;
            if (c.Entry == null || c.List != asList) Place(c, asList, size);
            c.Entry = e;
            c.Sel = sel;
            c.List = asList;
            c.Icon.sprite = e.Icon;
            c.Icon.color = e.CanCraft ? Color.white : new Color(0.5f, 0.5f, 0.5f, 0.55f);
            // A multi-output recipe shows " x" and its amount, but only when no existing item is
            // attached.
            c.Name.text = e.Name + (e.Recipe.m_amount > 1 && e.Item == null ? " x" + e.Recipe.m_amount : "");
            c.Name.color = sel ? Bright : (e.CanCraft ? Text : new Color(0.55f, 0.52f, 0.48f));
            var b = Biomes.Icon(Biomes.Of(e.Recipe));
            c.Badge.sprite = b;
            c.Badge.enabled = b != null;
            c.Favourite.enabled = c.Favourite.sprite != null && Favourites.Has(e.Prefab);
            c.Quality.gameObject.SetActive(e.Item != null);
            // In the upgrade tab the label reads current quality » next quality; elsewhere it adds
            // the stack count when above one.
            if (e.Item != null)
                c.Quality.text = e.Item.m_quality + (Recipes.Current == Recipes.Tab.Upgrade ? " » " + (e.Item.m_quality + 1) :
                    e.Item.m_stack > 1 ? " ×" + e.Item.m_stack : "");
            Lit(c.Button, sel, "slot_normal", "slot_selected");
            var st = c.Button.spriteState;
            // When the skin has no hover or selected sprite, the card's current sprite is used so
            // hovering does not blank it.
            st.highlightedSprite = Skin.Get(sel ? "slot_selected" : "slot_hover") ?? c.Button.image.sprite;
            c.Button.spriteState = st;
        }

        private static void Select(Recipes.Entry e)
        {
            selected = e;
            if (e != null && Recipes.Current != Recipes.Tab.Dismantle)
            {
                // The game's list entry must match both the recipe and the item data; a failing
                // SetRecipe is logged and does not stop the selection.
                int i = inv.m_availableRecipes.FindIndex(p => p.Recipe == e.Recipe && p.ItemData == e.Item);
                if (i >= 0) try { inv.SetRecipe(i, false); } catch (Exception ex) { Plugin.Debug("set recipe: " + ex.Message); }
            }
            Craft.Amount = 1;
            // Re-running Visible re-binds the cards so the old and new selected cards pick up
            // their changed Sel state.
            Visible();
            RefreshCard();
        }
    }
}
