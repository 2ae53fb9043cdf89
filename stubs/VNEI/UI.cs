// Stand-in for the VNEI mod's browser: its handler, the browser (search field, cells of items, an item's page) and its search. Not VNEI's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VNEI.Logic;

namespace VNEI.UI
{
    public class MainVneiHandler
    {
        public static MainVneiHandler Instance { get; internal set; }
        public bool VneiTabActive { get; private set; }
        private BaseUI baseUi;

        public BaseUI GetBaseUI() => baseUi;

        /// The browser, built the first time it is needed under the game's crafting frame.
        internal BaseUI Build()
        {
            if (baseUi == null) baseUi = BaseUI.Create(InventoryGui.instance.m_crafting);
            return baseUi;
        }

        public void SetTabActive()
        {
            Build();
            VneiTabActive = true;
            baseUi.gameObject.SetActive(true);
        }

        public void SetTabInactive()
        {
            VneiTabActive = false;
            if (baseUi != null) baseUi.gameObject.SetActive(false);
        }
    }

    /// The browser "VNEI": "root" holding the "search" field over a header of 100 units, then
    /// "cells" (a grid of 50-unit cells) or the item's "page" in the same place.
    public class BaseUI : MonoBehaviour
    {
        public RectTransform root;
        public SearchUI searchUi;
        private TMP_Text title, craftedFrom, station;

        internal static BaseUI Create(Transform parent)
        {
            var rt = Rect(parent, "VNEI");
            rt.gameObject.AddComponent<CanvasGroup>();
            var ui = rt.gameObject.AddComponent<BaseUI>();
            ui.root = Rect(rt, "root");
            var search = Band(Rect(ui.root, "search"), 30f, 40f);
            search.gameObject.AddComponent<Image>();
            var field = search.gameObject.AddComponent<TMP_InputField>();
            field.textComponent = Text(search, "Text");
            Fill(field.textComponent.rectTransform, 0f);
            var cells = Rect(ui.root, "cells");
            Fill(cells, 100f);
            var page = Rect(ui.root, "page");
            Fill(page, 100f);
            ui.title = Text(page, "title");
            Band(ui.title.rectTransform, 10f, 40f);
            ui.craftedFrom = Text(page, "crafted from");
            Band(ui.craftedFrom.rectTransform, 60f, 30f);
            ui.station = Text(page, "station");
            Band(ui.station.rectTransform, 100f, 30f);
            page.gameObject.SetActive(false);
            ui.searchUi = new SearchUI { search = field, cells = cells, page = page.gameObject };
            field.onValueChanged.AddListener(_ => ui.searchUi.UpdateSearch(true));
            ui.Size(10, 8);
            ui.searchUi.UpdateSearch(true);
            return ui;
        }

        /// Lays the browser out in x by y cells of 50 units under its header.
        public void SetSize(bool _, int x, int y)
        {
            Size(x, y);
            searchUi.UpdateSearch(false);
        }

        private void Size(int x, int y)
        {
            var size = new Vector2(x * 50f, y * 50f + 100f);
            ((RectTransform)transform).sizeDelta = size;
            root.sizeDelta = size;
            searchUi.columns = x;
            searchUi.capacity = x * y;
        }

        /// Shows the item's page in place of the cells.
        public void ShowRecipe(Item item, bool _)
        {
            var recipe = ObjectDB.instance.GetRecipe(item.Data);
            title.text = item.localizedName;
            craftedFrom.text = recipe == null ? "-" : string.Join(", ", recipe.m_resources.Select(r =>
                Localization.instance.Localize(r.m_resItem.m_itemData.m_shared.m_name) + " x" + r.m_amount));
            station.text = recipe != null && recipe.m_craftingStation != null
                ? Localization.instance.Localize(recipe.m_craftingStation.m_name) : "-";
            searchUi.page.SetActive(true);
            searchUi.cells.gameObject.SetActive(false);
        }

        internal static RectTransform Rect(Transform parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return (RectTransform)go.transform;
        }

        internal static TMP_Text Text(Transform parent, string name) =>
            Rect(parent, name).gameObject.AddComponent<TextMeshProUGUI>();

        /// Stretched over the parent below a header of that height.
        internal static void Fill(RectTransform rt, float top)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = new Vector2(0f, -top);
        }

        /// A line across the parent, its top that far below the parent's top.
        private static RectTransform Band(RectTransform rt, float top, float height)
        {
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = Vector2.one;
            rt.pivot = new Vector2(0.5f, 1f);
            rt.anchoredPosition = new Vector2(0f, -top);
            rt.sizeDelta = new Vector2(-20f, height);
            return rt;
        }
    }

    public class SearchUI
    {
        public List<ListItem> listItems = new List<ListItem>();
        internal TMP_InputField search;
        internal RectTransform cells;
        internal GameObject page;
        internal int columns, capacity;
        private readonly List<(Image icon, TMP_Text name)> shown = new List<(Image, TMP_Text)>();

        public class ListItem
        {
            public Item item;
        }

        /// Adds the indexed items not yet listed (keeping the list's order), then fills the cells, in
        /// that order, with the items that pass; a new search shows the cells in place of the page.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateSearch(bool newSearch)
        {
            var listed = new HashSet<Item>(listItems.Select(l => l.item));
            foreach (var item in Indexing.Items)
                if (!listed.Contains(item)) listItems.Add(new ListItem { item = item });
            if (newSearch)
            {
                page.SetActive(false);
                cells.gameObject.SetActive(true);
            }
            int n = 0;
            foreach (var row in listItems)
                if (n < capacity && CalculateActive(row.item)) Show(n++, row.item);
            for (int i = n; i < shown.Count; i++) shown[i].icon.gameObject.SetActive(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CalculateActive(Item item) =>
            string.IsNullOrEmpty(search.text) || item.localizedName.IndexOf(search.text, StringComparison.OrdinalIgnoreCase) >= 0;

        private void Show(int i, Item item)
        {
            if (i == shown.Count)
            {
                var rt = BaseUI.Rect(cells, "cell " + i);
                rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0f, 1f);
                rt.sizeDelta = new Vector2(50f, 50f);
                var name = BaseUI.Text(rt, "name");
                BaseUI.Fill(name.rectTransform, 0f);
                shown.Add((rt.gameObject.AddComponent<Image>(), name));
            }
            var (icon, text) = shown[i];
            ((RectTransform)icon.transform).anchoredPosition = new Vector2(i % columns * 50f, -(i / columns) * 50f);
            var icons = item.Data.m_shared.m_icons;
            icon.sprite = icons != null && icons.Length > 0 ? icons[0] : null;
            text.text = item.localizedName;
            icon.gameObject.SetActive(true);
        }
    }
}
