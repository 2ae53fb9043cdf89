/*
 * Shows VNEI's item browser as a tab inside this mod's window, reaching VNEI only through
 * reflection and Harmony. Present resolves VNEI's types and members once and caches whether all of
 * them were found. Show, Adopt and Release move VNEI's browser under an area of ours, size it in
 * whole 50px cells and hand it back. PatchBrowser hooks VNEI's search so that Shown filters and
 * Order sorts its list. Both hooks read the category, the ours flag and the sort mode that
 * Refilter sets, and the per-item Key cache that Order fills. Any failed reflective call goes
 * through Fail, which clears ok and so turns off every later entry point.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace CraftMenu
{
    // VNEI's browser as a tab within our window.
    //
    // VNEI's own "Attach to crafting & inventory window" setting decides
    // whether its browser is shown as a tab; its own tab name is used.
    internal static class Vnei
    {
        /// <summary>
        /// BepInEx plugin GUIDs, looked up in Chainloader.PluginInfos.
        /// </summary>
        private const string Guid = "com.maxsch.valheim.vnei";
        private const string Auga = "randyknapp.mods.auga";

        internal static bool Present {
            get {
                // Resolution runs only once. tried is set before the try, so a throw is cached
                // too, and later reads return ok, which Fail can still clear.
                if (tried) return ok;
                tried = true;
                try {
                    // These early returns leave ok at its default of false, so the cached answer
                    // stays false.
                    if (!Chainloader.PluginInfos.TryGetValue(Guid, out var info)
                        || info.Instance == null) return false;
                    // not together with Auga
                    if (Chainloader.PluginInfos.ContainsKey(Auga)) return false;
                    var asm = info.Instance.GetType().Assembly;
                    // throwOnError is true, so a type VNEI does not have throws into the catch
                    // below and disables the integration.
                    var plugin = asm.GetType("VNEI.Plugin", true);
                    var handler = asm.GetType("VNEI.UI.MainVneiHandler", true);
                    var baseUi = asm.GetType("VNEI.UI.BaseUI", true);
                    var item = asm.GetType("VNEI.Logic.Item", true);
                    var indexing = asm.GetType("VNEI.Logic.Indexing", true);
                    // NonPublic is absent, so only public members of VNEI are resolved here.
                    const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public;
                    // The `as` casts give null when the field holds another type, and the ok check
                    // below catches that.
                    attach = plugin.GetField("attachToCrafting", all)
                                   ?.GetValue(null) as ConfigEntry<bool>;
                    tabName = plugin.GetField("tabName", all)
                                    ?.GetValue(null) as ConfigEntry<string>;
                    uiOpen = plugin.GetField("isUiOpen", all);
                    openUi = plugin.GetMethod("OpenUI", all, null, Type.EmptyTypes, null);
                    handlerInstance = handler.GetProperty("Instance", all);
                    tabActive = handler.GetProperty("VneiTabActive", all);
                    getBase = handler.GetMethod("GetBaseUI", all, null, Type.EmptyTypes, null);
                    setActive = handler.GetMethod("SetTabActive", all, null, Type.EmptyTypes, null);
                    setInactive = handler.GetMethod("SetTabInactive", all, null, Type.EmptyTypes, null);
                    baseRoot = baseUi.GetField("root", all);
                    setSize = baseUi.GetMethod("SetSize", all,
                                               null, new[] { typeof(bool), typeof(int), typeof(int) }, null);
                    showRecipe = baseUi.GetMethod("ShowRecipe", all,
                                                  null, new[] { item, typeof(bool) }, null);
                    getItem = indexing.GetMethod("GetItem", all,
                                                 null, new[] { typeof(string) }, null);
                    // Every member must resolve; if even one is missing, ok is false and the
                    // integration stays off.
                    ok = attach != null && uiOpen != null
                      && openUi != null && handlerInstance != null && tabActive != null
                      && getBase != null && setActive != null && setInactive != null
                      && baseRoot != null && setSize != null
                      && showRecipe != null && getItem != null;
                    if (ok) Plugin.Log("VNEI " + info.Metadata.Version
                        + ": its browser as a tab of the window");
                    else Plugin.Warn("VNEI " + info.Metadata.Version
                        + ": its API is not as expected, no VNEI tab");
                    // The browser's list is patched only once the rest of VNEI's API has been
                    // found.
                    if (ok) PatchBrowser(asm, item, baseUi);
                } catch (Exception e) { ok = false; Plugin.Warn("VNEI: " + e.Message); }
                return ok;
            }
        }

        private static void Fail(string what, Exception e)
        {
            ok = false;
            // Method.Invoke wraps the real exception in a TargetInvocationException, so the inner
            // one's message is logged when there is one.
            Plugin.Warn("VNEI " + what + ": " + (e.InnerException ?? e).Message);
        }

        // VNEI's own setting: whether its browser is attached to the crafting window
        internal static bool Attached => Present && attach.Value;
        /// <summary>
        /// Falls back to "VNEI" when VNEI is absent, its setting is missing or its value is empty.
        /// </summary>
        internal static string TabName =>
            Present && tabName != null && !string.IsNullOrEmpty(tabName.Value)
                ? tabName.Value : "VNEI";

        /// <summary>
        /// The handler is fetched again on every use rather than cached.
        /// </summary>
        private static object Handler => handlerInstance.GetValue(null, null);
        // null until VNEI has built its browser
        private static Component BaseUi => getBase.Invoke(Handler, null) as Component;

        // whether their tab is the one showing
        internal static bool TabActive {
            get { if (!Attached) return false;
                // A failure here clears ok, so Attached and everything gated on it become false
                // from then on.
                try { return (bool)tabActive.GetValue(Handler, null); }
                catch (Exception e) { Fail("tab", e); return false; } }
        }

        internal static void Show(RectTransform area)
        {
            if (!Attached) return;
            // Activating VNEI's tab and adopting its browser happen together, so the browser is
            // placed and sized in the same call.
            try { setActive.Invoke(Handler, null); Adopt(area); }
            catch (Exception e) { Fail("show", e); }
        }

        internal static void Hide()
        {
            if (!Present) return;
            // Gated on Present rather than Attached, so the tab is deactivated even when VNEI's
            // attach setting is off.
            try { setInactive.Invoke(Handler, null); } catch (Exception e) { Fail("hide", e); }
        }

        // Drops everything held about their browser and its items.
        internal static void Forget() { adopted = null; cellsX = cellsY = -1; keys.Clear(); sortedMode = sortedCount = -1; }

        // Puts their browser under our area and sizes it to fill it.
        internal static void Adopt(RectTransform area)
        {
            if (!Attached || area == null) return;
            try {
                var ui = BaseUi;
                if (ui == null) return;
                var rt = (RectTransform)ui.transform;
                // Reparenting is redone when the browser sits elsewhere or VNEI has built a
                // different BaseUI instance.
                if (rt.parent != area || ui != adopted) {
                    adopted = ui;
                    rt.SetParent(area, false);
                    rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
                    rt.anchoredPosition = Vector2.zero;
                    rt.localScale = Vector3.one;
                    rt.localRotation = Quaternion.identity;
                    // Resetting the cached cell counts forces the setSize call below for the new
                    // root.
                    cellsX = cellsY = -1;      // a new root has never been dimensioned
                    var cg = ui.GetComponent<CanvasGroup>();
                    // Makes the browser fully visible and clickable under our area whatever its
                    // CanvasGroup was left at.
                    if (cg != null) { cg.alpha = 1f; cg.blocksRaycasts = true; cg.interactable = true; }
                }

                // the area below the header, as a whole number of 50px cells
                int x = Mathf.Max(1, Mathf.FloorToInt((area.rect.width - 10f) / 50f));
                // For example, an area of 510 by 610 gives x = floor(500/50) = 10 and y =
                // floor(510/50) = 10. Areas too small for one cell still get 1.
                int y = Mathf.Max(1, Mathf.FloorToInt((area.rect.height - 100f) / 50f));
                // VNEI is resized only when the cell counts change, not on every call.
                if (x != cellsX || y != cellsY) {
                    cellsX = x; cellsY = y;
                    setSize.Invoke(ui, new object[] { false, x, y });
                    Plugin.Debug(string.Format("VNEI: browser {0} x {1} cells in {2:0} x {3:0}",
                        x, y, area.rect.width, area.rect.height));
                }

                // recentre whatever actually fills the area
                var content = baseRoot.GetValue(ui) as RectTransform;
                if (content != null) {
                    // This is the gap between the centre of VNEI's content and the centre of our
                    // area, in the area's local space; the browser is shifted by the opposite
                    // amount.
                    var off = (Vector2)area.InverseTransformPoint(content.TransformPoint(content.rect.center))
                            - area.rect.center;
                    // A squared length of 0.25 means a gap of half a pixel; smaller gaps are left
                    // alone.
                    if (off.sqrMagnitude > 0.25f) rt.anchoredPosition -= off;
                }
            } catch (Exception e) { Fail("adopt", e); }
        }

        // What we know about each of their items, computed once per item
        sealed class Key
        {
            /// <summary>
            /// Station and Biome start at 999, so items without a recipe sort after those with one.
            /// </summary>
            internal string Category; internal string Name;
            internal float Weight; internal int Station; internal int Biome;
            internal int Index;
        }

        // Same object, not just an equal one
        sealed class Same : IEqualityComparer<object>
        {
            /// <summary>
            /// Keys go by object identity, so two VNEI items that compare as equal still get
            /// separate entries; RuntimeHelpers.GetHashCode ignores any overridden GetHashCode.
            /// </summary>
            public bool Equals(object a, object b) => ReferenceEquals(a, b);
            public int GetHashCode(object o) => RuntimeHelpers.GetHashCode(o);
        }

        // Their browser's list is filtered by our categories and sorted by our
        // sort modes through Harmony patches on its search.
        internal static bool Ordered;
        /// <summary>
        /// These are filled by PatchBrowser and used only by the Shown and Order hooks.
        /// </summary>
        static FieldInfo searchUiField, listItemsField, listItemItem;
        static FieldInfo itemPrefab, itemName;
        static MethodInfo updateSearch;

        static void PatchBrowser(Assembly asm, Type item, Type baseUi)
        {
            try {
                var searchUi = asm.GetType("VNEI.UI.SearchUI", true);
                // AccessTools also finds non-public members, unlike the public-only lookups in
                // Present.
                var calc = AccessTools.Method(searchUi, "CalculateActive");
                updateSearch = AccessTools.Method(searchUi, "UpdateSearch", new[] { typeof(bool) });
                listItemsField = AccessTools.Field(searchUi, "listItems");
                listItemItem = searchUi.GetNestedType("ListItem", BindingFlags.Public | BindingFlags.NonPublic)
                                       ?.GetField("item", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                searchUiField = baseUi.GetField("searchUi", BindingFlags.Instance | BindingFlags.Public);
                itemPrefab = item.GetField("prefab", BindingFlags.Instance | BindingFlags.Public);
                itemName = item.GetField("localizedName", BindingFlags.Instance | BindingFlags.Public);
                // All seven members are needed; without them no patch is installed and Ordered
                // stays false, so Refilter does nothing.
                if (calc == null || updateSearch == null || listItemsField == null || listItemItem == null
                    || searchUiField == null || itemPrefab == null || itemName == null) {
                    Plugin.Warn("VNEI: its browser's list is not as expected, no categories of ours there");
                    return;
                }
                var h = new Harmony("welvotra.craftmenu.vnei");
                // A postfix on CalculateActive can veto each item VNEI would show, and a prefix on
                // UpdateSearch reorders the list before VNEI searches it.
                h.Patch(calc, postfix: new HarmonyMethod(typeof(Vnei), "Shown"));
                h.Patch(updateSearch, prefix: new HarmonyMethod(typeof(Vnei), "Order"));
                Ordered = true;
            } catch (Exception e) { Ordered = false; Plugin.Warn("VNEI browser: " + e.Message); }
        }

        // Sets the category and sort mode for their browser and refreshes its
        // search when either changed
        internal static void Refilter(bool ourCategories, string cat, int sort)
        {
            if (!Ordered || !Attached) return;
            // A null category is treated as All.
            cat = cat ?? Categories.All;
            // Nothing is refreshed when none of the three settings changed.
            if (ours == ourCategories && category == cat && sortMode == sort) return;
            ours = ourCategories; category = cat; sortMode = sort;
            // Before VNEI has built its browser there is nothing to refresh; it searches with these
            // settings once built.
            try { var ui = BaseUi; var search = ui != null ? searchUiField.GetValue(ui) : null; if (search != null) updateSearch.Invoke(search, new object[] { true }); }
            catch (Exception e) { Fail("filter", e); }
        }

        // Of their items seen so far, the ones in a given category
        internal static int CountIn(string cat)
        {
            int n = 0;
            // Only items that Order has already keyed are counted, so the count grows as VNEI's
            // lists are seen.
            foreach (var k in keys.Values) if (cat == Categories.All || k.Category == cat) n++;
            return n;
        }

        // Hides the items outside the chosen category
        static void Shown(object item, ref bool __result)
        {
            // The hook only ever hides items: it never shows one VNEI rejected, and it does
            // nothing while our categories are off.
            if (!__result || !ours) return;
            string c = category;
            if (c == Categories.All) return;
            // An item not yet keyed is hidden along with the items of other categories.
            if (!keys.TryGetValue(item, out var k) || k.Category != c) __result = false;
        }

        // Sorts their list by our sort mode:
        //   1 by name; 2 by station then name; 3 by biome then station then
        //   name; 4 by weight then name; any other in the order items were seen
        static void Order(object __instance)
        {
            try {
                if (!(listItemsField.GetValue(__instance) is IList list)) return;
                // items not seen before get their key now
                int next = keys.Count;
                foreach (object row in list) {
                    object it = listItemItem.GetValue(row);
                    if (it != null && !keys.ContainsKey(it)) keys[it] = Make(it, next++);
                }
                // The list is sorted again only when the sort mode or the list's length differs
                // from the last sort.
                if (sortMode == sortedMode && list.Count == sortedCount) return;
                sortedMode = sortMode; sortedCount = list.Count;
                // The rows are copied out first so the list can be overwritten in place.
                var rows = new object[list.Count]; list.CopyTo(rows, 0);
                var order = Compare(sortMode);
                var seq = rows.Select(r => {
                    // A row whose item is null is looked up by the row itself.
                    keys.TryGetValue(listItemItem.GetValue(r) ?? r, out var k);
                    return (r, k);
                }).ToList();
                // A row without a key compares as equal to any other. Among keyed rows, Index
                // breaks every tie.
                seq.Sort((a, b) => a.k == null || b.k == null ? 0 : order(a.k, b.k));
                // The sorted rows are written back into VNEI's own list object.
                for (int i = 0; i < seq.Count; i++) list[i] = seq[i].r;
            } catch (Exception e) { Plugin.Warn("VNEI order: " + e.Message); }
        }

        static Key Make(object it, int index)
        {
            // Defaults are an empty name, the "misc" category and station and biome 999.
            var k = new Key { Index = index, Name = itemName.GetValue(it) as string ?? "",
                              Category = "misc", Station = 999, Biome = 999 };
            var prefab = itemPrefab.GetValue(it) as GameObject;
            var drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            var shared = drop != null && drop.m_itemData != null ? drop.m_itemData.m_shared : null;
            // Items without an ItemDrop keep the defaults and so sort last by station or biome.
            if (shared == null) return k;
            k.Category = Categories.Of(shared);
            k.Weight = shared.m_weight;
            var recipe = ObjectDB.instance != null ? ObjectDB.instance.GetRecipe(drop.m_itemData) : null;
            if (recipe != null) {
                // A recipe with no crafting station gets 0, so hand-made items come before those
                // needing a station.
                k.Station = recipe.m_craftingStation != null ? recipe.GetRequiredStationLevel(1) : 0;
                k.Biome = (int)Biomes.Of(recipe);
            }
            return k;
        }

        /// <summary>
        /// For example, in mode 2 two items at station level 1 named "Bow" and "Axe" tie on
        /// station, and ByName puts "Axe" first. Equal names fall back to Index.
        /// </summary>
        private static Comparison<Key> Compare(int mode)
        {
            switch (mode) {
            case 1:           // name, then the order seen
                return (a, b) => Chain(ByName(a, b), a.Index.CompareTo(b.Index));
            case 2:           // station: station level, then name
                return (a, b) => Chain(a.Station.CompareTo(b.Station), ByName(a, b), a.Index.CompareTo(b.Index));
            case 3:           // biome: biome, then station level, then name
                return (a, b) => Chain(a.Biome.CompareTo(b.Biome), a.Station.CompareTo(b.Station), ByName(a, b), a.Index.CompareTo(b.Index));
            case 4:           // weight: weight, then name
                return (a, b) => Chain(a.Weight.CompareTo(b.Weight), ByName(a, b), a.Index.CompareTo(b.Index));
            default:          // the order seen
                return (a, b) => a.Index.CompareTo(b.Index);
            }
        }

        /// <summary>
        /// The comparison ignores case and follows the current culture.
        /// </summary>
        static int ByName(Key a, Key b) => string.Compare(a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase);
        /// <summary>
        /// This returns the first non-zero result, e.g. Chain(0, -1, 1) = -1; all arguments are
        /// evaluated first.
        /// </summary>
        internal static int Chain(params int[] r) { foreach (var n in r) if (n != 0) return n; return 0; }

        // Gives their browser back to the given panel
        internal static void Release(Transform panel)
        {
            // Does nothing when no browser has been adopted.
            if (adopted == null) return;
            try { adopted.transform.SetParent(panel, false); }
            catch (Exception e) { Plugin.Warn("VNEI release: " + e.Message); }
            // The reference is cleared even when reparenting threw.
            adopted = null;
        }

        internal static bool ShowItem(string prefab)
        {
            // Gated on Present, so it works whether or not the browser is attached.
            if (!Present || string.IsNullOrEmpty(prefab)) return false;
            try {
                var item = getItem.Invoke(null, new object[] { prefab });
                if (item == null) return false;
                // not attached: open their own window first when it is closed
                if (!attach.Value && !(bool)uiOpen.GetValue(null)) openUi.Invoke(null, null);
                var ui = BaseUi;
                if (ui == null) return false;
                showRecipe.Invoke(ui, new[] { item, (object)true });
                return true;
            } catch (Exception e) { Fail("item", e); return false; }
        }

        /// <summary>
        /// tried and ok together cache the outcome of Present.
        /// </summary>
        private static bool tried, ok;
        private static ConfigEntry<bool> attach;
        private static ConfigEntry<string> tabName;
        private static PropertyInfo handlerInstance;
        private static PropertyInfo tabActive;
        private static FieldInfo uiOpen;
        private static FieldInfo baseRoot;
        private static MethodInfo getBase;
        private static MethodInfo setActive;
        private static MethodInfo setInactive;
        private static MethodInfo setSize;
        private static MethodInfo showRecipe;
        private static MethodInfo getItem;
        private static MethodInfo openUi;

        /// <summary>
        /// The browser last placed under our area, and its size in cells. A value of -1 means it
        /// has not been sized yet.
        /// </summary>
        private static Component adopted;
        private static int cellsX = -1, cellsY = -1;

        // keys of their items, by the item object
        static readonly Dictionary<object, Key> keys = new Dictionary<object, Key>(new Same());
        // the sort mode and list size last sorted
        static int sortedMode = -1, sortedCount = -1;
        /// <summary>
        /// This is read by the Shown and Order hooks and written by Refilter.
        /// </summary>
        static volatile string category = Categories.All;
        private static volatile bool ours;
        /// <summary>
        /// It starts at 0, which Compare treats as the order in which items were seen.
        /// </summary>
        private static int sortMode;
    }
}
