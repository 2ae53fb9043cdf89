using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using GUIFramework;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace CraftMenu;

// The crafting window, built in steps under the game's own frame.
internal static partial class Window
{
  static void Glow(Button b, bool on)
  {
    if (b == null || b.image == null) { return; }
    Outline o = b.GetComponent<Outline>();
    if (o == null)
    {
      o = b.gameObject.AddComponent<Outline>();
      o.effectColor = new Color(1f, 0.75f, 0.3f, 0.9f);
      o.effectDistance = new Vector2(1.5f, -1.5f);
      o.useGraphicAlpha = false;
    }
    // Values are set only when they change, so calling this every frame does not keep dirtying the
    // graphics.
    if (o.enabled != on) { o.enabled = on; }
    foreach (TMP_Text t in b.GetComponentsInChildren<TMP_Text>(true))
    {
      // Only children named "text" are recoloured. Icons and other labels keep their colours.
      if (t.name != "text") { continue; }
      Color c = on ? Bright : Quiet;
      if (t.color != c) { t.color = c; }
    }
  }

  // The tooltip prefab the game's inventory uses, found once and kept.
  static GameObject TooltipPrefab()
  {
    // A null result is not cached, so the search is tried again on the next call.
    if (tooltipPrefab != null) { return tooltipPrefab; }
    UITooltip found = inv.m_playerGrid != null && inv.m_playerGrid.m_elementPrefab != null
      ? inv.m_playerGrid.m_elementPrefab.GetComponent<UITooltip>() : null;
    tooltipPrefab = found != null ? found.m_tooltipPrefab : null;
    if (tooltipPrefab == null)
    {
      tooltipPrefab = inv.GetComponentsInChildren<UITooltip>(true)
        .Select(t => t.m_tooltipPrefab).FirstOrDefault(p => p != null);
    }
    return tooltipPrefab;
  }

  static void Tooltip(Button b, string text)
  {
    // When no prefab is found, the button is left with no tooltip at all.
    if (TooltipPrefab() == null || b == null) { return; }
    UITooltip tip = b.GetComponent<UITooltip>();
    if (tip == null) { tip = b.gameObject.AddComponent<UITooltip>(); }
    tip.m_tooltipPrefab = tooltipPrefab;
    tip.m_text = text;
  }

  static void Tooltip(Button b, string ru, string en)
  {
    Tooltip(b, Plugin.T(ru, en));
    // Both texts are recorded even when no tooltip was set. The list is emptied whenever the
    // window is torn down.
    tips.Add((b, ru, en));
  }

  // A writable line: the game's own on the game's kit, otherwise a stock
  // field left to its own dress. None of the game's copies carries behavior
  // we want back, so each stock one still on them goes.
  static TMP_InputField Field(Transform parent, string name, string placeholderRu, string placeholderEn)
  {
    GuiInputField stock = TextInput.instance != null ? TextInput.instance.m_inputField : null;
    TMP_InputField f;
    if (stock != null)
    {
      GameObject o = Object.Instantiate(stock.gameObject, parent);
      o.name = name;
      // The copy takes on the source's active state, and the game's field may be inactive.
      o.SetActive(true);
      f = o.GetComponent<TMP_InputField>();
      // Fresh events rather than RemoveAllListeners, which leaves the listeners serialized on the
      // game's copy in place; new ones drop those as well.
      f.onEndEdit = new();
      f.onSubmit = new();
      f.onValueChanged = new();
      f.onSelect = new();
      f.onDeselect = new();
      // The copy's game pad hints go with the rest of its behavior.
      foreach (UIGamePad pad in o.GetComponentsInChildren<UIGamePad>(true)) { Object.Destroy(pad); }
      f.text = "";
      // 0 lifts the copy's length limit.
      f.characterLimit = 0;
    }
    else
    {
      RectTransform o = Rect(parent, name);
      o.gameObject.AddComponent<Image>();
      f = o.gameObject.AddComponent<TMP_InputField>();
      RectTransform vp = Rect(o, "Text Area");
      Stretch(vp, 8, 2, 8, 2);
      vp.gameObject.AddComponent<RectMask2D>();
      TMP_Text txt = Label(vp, "Text", FontKind.Serif, 18, TextAlignmentOptions.Left, Color.white, false);
      Stretch((RectTransform)txt.transform, 0, 0, 0, 0);
      TMP_Text ph = Label(vp, "Placeholder", FontKind.Serif, 18, TextAlignmentOptions.Left, Muted, false);
      Stretch((RectTransform)ph.transform, 0, 0, 0, 0);
      f.textViewport = vp;
      f.textComponent = txt;
      f.placeholder = ph;
    }
    Image img = f.GetComponent<Image>();
    Sprite inputSprite = Skin.Get("input");
    if (img != null && inputSprite != null)
    {
      img.sprite = inputSprite;
      img.type = Image.Type.Sliced;
      img.color = Color.white;
      // A sliced skin sprite is not tinted by selection states.
      f.transition = Selectable.Transition.None;
    }
    foreach (TMP_Text t in f.GetComponentsInChildren<TMP_Text>(true))
    {
      t.fontSize = F(17f);
      // Auto sizing is turned off so that F(17) holds for the text and the placeholder alike.
      t.enableAutoSizing = false;
    }
    if (f.placeholder is TMP_Text placeholder) { Say(placeholder, placeholderRu, placeholderEn); }
    return f;
  }

  // The portrait band over the card, tall or short; the name and quality
  // under it follow.
  static void PortraitHeight(bool tall)
  {
    // tallPortrait starts out null, so the first call always lays the band out, whichever height
    // is asked for.
    if (tallPortrait == tall || portraitRect == null) { return; }
    tallPortrait = tall;
    // With no height the band is hidden, and the name moves up without the
    // gap that would sit under it.
    float pick = tall ? portraitTall : portraitShort;
    portraitRect.gameObject.SetActive(pick > 0f);
    Band(portraitRect, portraitTop, pick, S(12f), S(12f));
    float nameTop = portraitTop + pick + (pick > 0f ? Window.nameTop : 0f);
    Band((RectTransform)cardName.transform, nameTop, SG(30f), S(14f), S(14f));
    Band((RectTransform)cardQuality.transform, nameTop + SG(30f), SG(18f), S(14f), S(14f));
    // The scroll's top sits below the name band (30) and the quality band (18), with a 2-unit gap
    // under it.
    cardScroll.offsetMax = new Vector2(-S(14f), -(nameTop + SG(30f) + SG(20f)));
  }

  internal static bool Ready => ready && root != null;

  /// <summary>
  /// This equals S(84) unless S and SG scale differently.
  /// </summary>
  static float categoryRowHeight => S(84f) + SG(14f) - S(14f);

  // Builds the window one step a call; true once it is finished. The time of
  // each step is logged at the end.
  static bool BuildStep()
  {
    // Root is created in step 1, so it may be null up to there. If it is gone at any later step,
    // the build starts over from step 0.
    if (root == null && buildStep > 1) { buildStep = 0; }
    buildClock.Reset();
    buildClock.Start();
    switch (buildStep)
    {
      case 0:
        ready = false;
        Skin.Ensure();
        break;
      case 1: Build(); break;
      case 2:
        float y = buildY;
        BuildCategories(ref y);
        BuildToolbar(ref y);
        bodyTop = y;
        break;
      case 3: BuildBody(); break;
      case 4:
        BuildFoldBar();
        BuildEdges();
        ShowPages();
        AlignStrip();
        // A failing look hook is only logged, so the build goes on without it.
        try { UiLook.Created(root); }
        catch (Exception e) { Plugin.Warn("ui look: " + e.Message); }
        break;
      default:
        ready = true;
        OnGameList();
        // The window may open on the VNEI tab.
        if (Recipes.Current == Recipes.Tab.Vnei) { Vnei.Show(vneiArea); }
        // The window was kept invisible while it was built.
        if (building != null)
        {
          building.alpha = 1f;
          UnityEngine.Object.Destroy(building);
          building = null;
        }
        buildMs[5] = (float)buildClock.Elapsed.TotalMilliseconds;
        Plugin.Log("window built in 6 frames: "
          + string.Join(" + ", buildMs.Select(ms => ms.ToString("0.0", CultureInfo.InvariantCulture)).ToArray()) + " ms");
        // This resets the count so the next rebuild starts from step 0.
        buildStep = 0;
        return true;
    }
    // Steps 0 to 4 each record their own time here and the last one fills index 5, so buildMs
    // needs at least six entries.
    buildMs[buildStep] = (float)buildClock.Elapsed.TotalMilliseconds;
    buildStep++;
    return false;
  }

  // The window's root under the frame, with its wooden backing, its outer
  // panel, the header and the tabs.
  static void Build()
  {
    if (root != null) { return; }
    Skin.Ensure();
    Size();
    root = Rect(frame, "CraftMenu");
    // Hidden and not clickable until the build is done.
    building = root.gameObject.AddComponent<CanvasGroup>();
    building.alpha = 0f;
    building.blocksRaycasts = false;
    building.interactable = false;
    Stretch(root, 0, -drop, 0, -raise);

    RectTransform wood = Rect(root, "wood");
    Stretch(wood, 6, 6, 6, 6);
    Image w = wood.gameObject.AddComponent<Image>();
    if (Skin.Wood != null)
    {
      w.sprite = Skin.Wood; w.type = Image.Type.Tiled;
      w.pixelsPerUnitMultiplier = Skin.Multiplier;
    }
    else
    {
      w.sprite = FlatSprite(); w.type = Image.Type.Sliced;
      w.color = new Color(0.14f, 0.1f, 0.07f, 0.97f);
    }
    // In the game's own dress the window is the game's panel below, and this
    // framing would only show past its transparent middle.
    w.enabled = !Skin.GameLook;

    RectTransform panel = Rect(root, "panel");
    Stretch(panel, 0, 0, 0, 0);
    // Though fully transparent, the panel still takes raycasts, so clicks on the window's empty
    // areas stop there.
    Skin.Panel(panel.gameObject, "panel_outer", new Color(0, 0, 0, 0)).raycastTarget = true;

    float y = Pad;
    BuildHeader(ref y);
    BuildTabs(ref y);
    // The running height is kept for step 2, which is run on a later frame.
    buildY = y;
  }

  // Warms up the first open in small steps, once a player has been in the
  // world for a few seconds: the skin, the outer panel, then the biomes of
  // the recipes, 25 a step.
  static void Prepare()
  {
    if (prepareStep < 0) { return; }
    if (Player.m_localPlayer == null || ObjectDB.instance == null)
    {
      prepareWait = 0f;
      return;
    }
    // Unscaled time keeps the count running while the game's time scale is 0. The count starts
    // again whenever the player or the item database is missing.
    if ((prepareWait += Time.unscaledDeltaTime) < 4f) { return; }
    List<Recipe> all = ObjectDB.instance.m_recipes;
    if (prepareStep == 0) { Skin.Ensure(); }
    else if (prepareStep == 1) { Skin.Get("panel_outer"); }
    else
    {
      // Steps from 2 on each take 25 recipes. Step 2 covers recipes 0 to 24 and step 5 starts at
      // 75. Once the start passes the end, the warm-up is marked done with -1.
      int first = (prepareStep - 2) * 25;
      if (all == null || first >= all.Count) { prepareStep = -1; return; }
      for (int i = first; i < Mathf.Min(first + 25, all.Count); i++)
      {
        if (all[i] == null || all[i].m_item == null) { continue; }
        Biomes.Of(all[i]);
      }
    }
    prepareStep++;
  }

  // Drops every reference into the scene and resets the window's state.
  static void Forget()
  {
    // Failures here are swallowed so that the rest of the teardown still runs.
    try { Edge.Done(); } catch { }
    try { Preview.Clear(); } catch { }
    Driver.Unwatch();
    // Every static field holding a Unity object is nulled by reflection. Constants are skipped,
    // readonly ones are left as they are, and everything that isn't a Unity object is reset by
    // hand below.
    foreach (FieldInfo f in typeof(Window).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
    {
      if (f.IsLiteral) { continue; }
      if (typeof(Object).IsAssignableFrom(f.FieldType))
      {
        if (!f.IsInitOnly) { f.SetValue(null, null); }
      }
      else if (f.FieldType.IsArray && typeof(Object).IsAssignableFrom(f.FieldType.GetElementType()))
      {
        // Only the elements are cleared. The array itself stays, so its length still drives the
        // next build, as tabs.Length does in BuildTabs.
        if (f.GetValue(null) is Array arr) { Array.Clear(arr, 0, arr.Length); }
      }
    }
    said.Clear();
    tips.Clear();
    categoryButtons.Clear();
    cards.Clear();
    reqs.Clear();
    selected = null;
    shownEntry = null;
    ready = false;
    buildStep = 0;
    tallPortrait = null;
    saidRussian = null;
    // NaN compares unequal to every value, itself included, so no new shift can match it.
    shownShift = float.NaN;
    stripLean = 0f;
    stripOpen = false;
    stripTouched = false;
    prepareStep = 0;
    prepareWait = 0f;
    Recipes.Forget();
    Stock.Forget();
    Biomes.Clear();
    Skin.Forget();
    Vnei.Forget();
  }

  // A resolution or high-dpi change moves the canvas's metrics; sizes are
  // computed at build time, so the window is rebuilt rather than left to
  // scale badly.
  internal static void Resize()
  {
    if (root == null) { return; }
    try
    {
      // VNEI's browser may sit inside the window; it is handed back first.
      Vnei.Release(frame);
      OnHide(); Edge.Done();
      // Destroy only takes effect at the end of the frame. Deactivating first hides the window and
      // stops its behaviour straight away.
      root.gameObject.SetActive(false);
      Object.Destroy(root.gameObject);
    }
    catch (Exception e) { Plugin.Warn("resize: " + e.Message); }
    // This reset runs even when the teardown above threw, so the next build always starts from
    // nothing.
    root = null; foldBar = null; building = null;
    ready = false;
    buildStep = 0;
    said.Clear();
    tips.Clear();
    categoryButtons.Clear();
    cards.Clear();
    reqs.Clear();
    tallPortrait = null;
    shownShift = float.NaN;
    rootCanvas = null;
    ShowStrip(true);
  }

  // ---- layout ---------------------------------------------------------

  static void BuildHeader(ref float y)
  {
    float h = S(68f), side = S(40f);
    RectTransform header = Rect(root, "header");
    Band(header, S(6), h, side, side);
    Skin.Panel(header.gameObject, "header_ornament", new Color(0, 0, 0, 0)).enabled = !Skin.GameLook;
    title = Label(header, "title", FontKind.Norse, 34f, TextAlignmentOptions.Center,
      UiLook.Tint("title", Title), false);
    // Equal insets on both sides keep the title centred in the header.
    Stretch((RectTransform)title.transform, S(120f), 0, S(120f), 0);
    Say(title, "РЕМЕСЛО", "CRAFTING");
    // The braid under the name, copied from the stock window's line.
    if (Skin.GameLook)
    {
      Image src = frame.Find("BraidLineHorisontalMedium")?.GetComponent<Image>();
      if (src != null && src.sprite != null)
      {
        Image braid = Rect(header, "braid").gameObject.AddComponent<Image>();
        braid.sprite = src.sprite;
        braid.color = src.color;
        braid.material = src.material;
        braid.preserveAspect = true;
        braid.raycastTarget = false;
        RectTransform r = braid.rectTransform;
        r.anchorMin = new Vector2(0, 0);
        r.anchorMax = new Vector2(1, 0);
        r.pivot = new Vector2(.5f, 0);
        r.anchoredPosition = new Vector2(0, S(2f));
        r.sizeDelta = new Vector2(-S(60f), S(16f));
        // Drawn first, so the braid sits behind the title.
        r.SetAsFirstSibling();
      }
    }
    y = S(6f) + h + Gap;

    RectTransform station = Rect(header, "station");
    At(station, new Vector2(1, .5f), new Vector2(1, .5f), -S(14f), 0, S(200f), h - S(12f));
    RectTransform iconRect = Rect(station, "icon");
    At(iconRect, new Vector2(0, .5f), new Vector2(0, .5f), 0, 0, S(40f), S(40f));
    stationIcon = iconRect.gameObject.AddComponent<Image>();
    stationIcon.preserveAspect = true;
    stationIcon.raycastTarget = false;
    stationIcon.material = inv.m_craftingStationIcon != null ? inv.m_craftingStationIcon.material : null;
    stationName = Label(station, "name", FontKind.Serif, 15f, TextAlignmentOptions.Left, Text);
    At((RectTransform)stationName.transform, new Vector2(0, .5f), new Vector2(0, .5f), S(48f), S(9f), S(180f), S(20f));
    stationLevel = Label(station, "level", FontKind.Sans, 14f, TextAlignmentOptions.Left, Gold, false);
    At((RectTransform)stationLevel.transform, new Vector2(0, .5f), new Vector2(0, .5f), S(48f), -S(10f), S(180f), S(18f));
  }

  // The game's repair pick at the start of the row, shown only where the game
  // would show it and driven by the window's own call.
  static void BuildRepair(RectTransform row, float h)
  {
    float side = h + S(26f);
    repair = Utility(row, "repair", null, side, S(46f));
    // Kept out of the layout. The row's left padding of side + 6, which is the row spacing, holds
    // its place instead.
    repair.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
    At((RectTransform)repair.transform, new Vector2(0, 0), new Vector2(0, 0), 0, 0, side, side);
    tabsRow = row.GetComponent<HorizontalLayoutGroup>();
    repairSide = side;
    tabsRow.padding = new RectOffset((int)(side + 6f), 0, 0, 0);
    Image src = inv.m_repairButton != null
      ? inv.m_repairButton.GetComponentsInChildren<Image>(true).FirstOrDefault(
        i => i.sprite != null && i.sprite.name == "repair2")
      : null;
    // This relies on Utility having made a child named "icon".
    Image mark = repair.transform.Find("icon").GetComponent<Image>();
    if (src != null)
    {
      mark.sprite = src.sprite;
      mark.material = src.material;
      mark.enabled = true;
    }
    // The state is refreshed after each press, since a repair can leave nothing left to repair.
    repair.onClick.AddListener(() =>
    {
      try { inv.OnRepairPressed(); } catch (Exception e) { Plugin.Warn("repair: " + e.Message); }
      UpdateRepair();
    });
    Tooltip(repair, "Починить предмет (по одному за нажатие)", "Repair an item (one a click)");
  }

  // Shown where the game would show it, answered by the game.
  static void UpdateRepair()
  {
    if (repair == null || Player.m_localPlayer == null) { return; }
    Player p = Player.m_localPlayer;
    CraftingStation st = p.GetCurrentCraftingStation();
    // Without a station, the button shows only under the no-cost cheat.
    bool shown = st != null ? st.m_canRepair : p.NoCostCheat();
    if (repair.gameObject.activeSelf != shown)
    {
      repair.gameObject.SetActive(shown);
      // The reserved space follows the button, so the tabs close up when it is hidden. The padding
      // is cast to int, which drops any fraction.
      tabsRow.padding = new RectOffset(shown ? (int)(repairSide + 6f) : 0, 0, 0, 0);
      LayoutRebuilder.MarkLayoutForRebuild((RectTransform)tabsRow.transform);
    }
    if (!shown) { return; }
    bool can = false;
    // If the game's check throws, the button stays shown but disabled.
    try { can = inv.HaveRepairableItems(); }
    catch (Exception e) { Plugin.Debug("repair: " + e.Message); }
    if (repair.interactable != can) { repair.interactable = can; }
    Image mark = repair.transform.Find("icon").GetComponent<Image>();
    Button gameButton = inv.m_repairButton;
    // The disabled look is taken from the game's own repair button when it tints by colour.
    // Otherwise a half-transparent grey is used.
    Color off = gameButton != null && gameButton.transition == Selectable.Transition.ColorTint
      ? gameButton.colors.disabledColor * gameButton.colors.colorMultiplier : new Color(.78f, .78f, .78f, .5f);
    Color want = can ? Color.white : off;
    if (mark.color != want) { mark.color = want; }
  }

  static void BuildTabs(ref float y)
  {
    float h = S(54f);
    RectTransform row = Rect(root, "tabs");
    Band(row, y, h, Pad, Pad);
    HorizontalLayoutGroup hl = row.gameObject.AddComponent<HorizontalLayoutGroup>();
    hl.spacing = 6; hl.childControlWidth = true; hl.childControlHeight = true;
    hl.childForceExpandWidth = false; hl.childForceExpandHeight = true;

    BuildRepair(row, h);

    // Taken out of the row onto the root, beside the row's left edge, and
    // drawn over the rest.
    float side = h + S(26f);
    // Placed by BuildRepair, the button is then moved onto the root. Its bottom is set flush with
    // the row's bottom and it rises side - h above it. For example, with y 100, h 54 and side 80,
    // its top is at 74 and its bottom at 154.
    repair.transform.SetParent(root, false);
    At((RectTransform)repair.transform, new Vector2(0, 1), new Vector2(0, 1),
      Pad, -(y + h - side), side, side);
    repair.transform.SetAsLastSibling();
    UpdateRepair();

    for (int i = 0; i < tabs.Length; i++)
    {
      // The loop variable of a for loop is shared by every iteration, so the click handler needs
      // its own copy.
      int tab = i;
      Button b = MakeButton(row, "tab " + i, "tab_normal", "tab_hover", "tab_selected", new Color(0, 0, 0, .45f));
      LayoutElement le = b.gameObject.AddComponent<LayoutElement>();
      le.flexibleWidth = 1; le.minWidth = 0; le.preferredWidth = 0;
      RectTransform ic = Rect(b.transform, "icon");
      At(ic, new Vector2(0, .5f), new Vector2(0, .5f), S(18f), 0, S(30f), S(30f));
      Skin.Icon(ic.gameObject, TabNames[i].icon);
      TMP_Text l = Label(b.transform, "text", FontKind.Serif, 20f, TextAlignmentOptions.Center, Text);
      Stretch((RectTransform)l.transform, S(40f), 0, S(10f), 0);
      l.enableAutoSizing = true;
      l.fontSizeMin = F(12f);
      l.fontSizeMax = F(20f);
      // A null Russian name marks the VNEI tab, whose label comes from VNEI itself.
      if (TabNames[i].ru != null) { Say(l, TabNames[i].ru, TabNames[i].en); }
      else { l.text = Vnei.TabName.ToUpperInvariant(); }
      // The tab index is cast straight to Recipes.Tab, so the order of TabNames must match that
      // enum.
      b.onClick.AddListener(() => SetTab((Recipes.Tab)tab));
      tabs[i] = b;
    }
    y += h + Gap;
    tabsBottom = y;

    // The area VNEI's browser is shown in, under the tabs.
    vneiArea = Rect(root, "vnei");
    Stretch(vneiArea, Pad, Pad, Pad, y);
    vneiArea.gameObject.SetActive(false);
    BuildVneiBar();
  }

  // A bar under the tabs for VNEI: a toggle for our categories and a sort
  // picker for its items.
  static void BuildVneiBar()
  {
    // Without VNEI, or when it isn't Ordered, there is no bar, and vneiBar keeps whatever it held
    // before.
    if (!Vnei.Present || !Vnei.Ordered) { return; }
    float h = S(40f), line = h - S(8f);
    vneiBar = Rect(root, "vnei bar");
    Band(vneiBar, tabsBottom, h, Pad, Pad);
    Skin.Panel(vneiBar.gameObject, "toolbar", new Color(0, 0, 0, .3f));
    Button ours = MakeButton(vneiBar, "ours", Skin.Get("checkbox_empty") != null ? "checkbox_empty" : "utility_normal");
    At((RectTransform)ours.transform, new Vector2(0, .5f), new Vector2(0, .5f), S(10f), 0, S(24f), S(24f));
    RectTransform mk = Rect(ours.transform, "mark");
    Stretch(mk, 3, 3, 3, 3);
    vneiOursMark = Skin.Icon(mk.gameObject, "check");
    ours.onClick.AddListener(() => Plugin.VneiCategories.Value = !Plugin.VneiCategories.Value);
    Tooltip(ours, "Наши категории над браузером VNEI (иначе — только его типы)",
      "Our categories over VNEI's browser (else its types alone)");
    TMP_Text lab = Label(vneiBar, "ours label", FontKind.Serif, 15f, TextAlignmentOptions.Left, Text);
    At((RectTransform)lab.transform, new Vector2(0, .5f), new Vector2(0, .5f), S(42f), 0, S(200f), line);
    Say(lab, "Наши категории", "Our categories");

    Button next = Arrow(vneiBar, "next", "›", line);
    At((RectTransform)next.transform, new Vector2(1, .5f), new Vector2(1, .5f), -S(8f), 0, line, line);
    // This wraps around at the end, so with 4 names, 3 moves on to 0.
    next.onClick.AddListener(() => Plugin.VneiSort.Value = (Plugin.VneiSort.Value + 1) % Sorting.Names.Length);
    vneiSortLabel = Label(vneiBar, "sort", FontKind.Serif, 15f, TextAlignmentOptions.Center, Gold);
    vneiSortLabel.enableAutoSizing = true;
    vneiSortLabel.fontSizeMin = F(11f);
    vneiSortLabel.fontSizeMax = F(15f);
    At((RectTransform)vneiSortLabel.transform, new Vector2(1, .5f), new Vector2(1, .5f), -S(8f) - line - S(4f), 0, S(170f), line);
    Button prev = Arrow(vneiBar, "previous", "‹", line);
    // 178 = 4 + 170 + 4, which leaves a gap of S(4) on each side of the sort label.
    At((RectTransform)prev.transform, new Vector2(1, .5f), new Vector2(1, .5f), -S(8f) - line - S(178f), 0, line, line);
    // Length is added before 1 is taken away so the result never goes negative. With 4 names, 0
    // steps back to (0 + 4 - 1) % 4 = 3.
    prev.onClick.AddListener(() => Plugin.VneiSort.Value = (Plugin.VneiSort.Value + Sorting.Names.Length - 1) % Sorting.Names.Length);
    Tooltip(prev, "Сортировка предметов VNEI", "Sorting of VNEI's items");
    Tooltip(next, "Сортировка предметов VNEI", "Sorting of VNEI's items");
    // The bar starts hidden.
    vneiBar.gameObject.SetActive(false);
  }

  // A short square keycap-looking button for the sort strip.
  static Button Arrow(Transform parent, string name, string glyph, float size)
  {
    Button b = MakeButton(parent, name, "utility_normal", "utility_selected", "utility_selected");
    TMP_Text l = Label(b.transform, "text", FontKind.Serif, 22f, TextAlignmentOptions.Center, Gold);
    Stretch((RectTransform)l.transform, 0, 0, 0, S(3f));
    l.text = glyph;
    return b;
  }
}
