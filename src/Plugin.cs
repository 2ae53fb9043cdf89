using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace CraftMenu;

/// <summary>
/// The same Guid also names the Harmony instance in Awake.
/// </summary>
[BepInEx.BepInPlugin(Guid, "CraftMenu", Version)]
public sealed class Plugin : BepInEx.BaseUnityPlugin {
    public const string Guid = "welvotra.craftmenu";
    public const string Version = "0.1.27";

    private static BepInEx.Logging.ManualLogSource log = null!;
    internal static BepInEx.Configuration.ConfigFile Cfg = null!;
    internal static string Folder = null!;

    internal static BepInEx.Configuration.ConfigEntry<bool> Enabled = null!;
    internal static BepInEx.Configuration.ConfigEntry<bool> Wide = null!;
    internal static BepInEx.Configuration.ConfigEntry<bool> Portrait3D = null!;
    internal static BepInEx.Configuration.ConfigEntry<bool> ShowPreview = null!;
    internal static BepInEx.Configuration.ConfigEntry<bool> OnlyAvailable = null!;
    internal static BepInEx.Configuration.ConfigEntry<bool> ListView = null!;
    internal static BepInEx.Configuration.ConfigEntry<bool> FavouritesOnly = null!;
    internal static BepInEx.Configuration.ConfigEntry<bool> CentreStrip = null!;
    internal static BepInEx.Configuration.ConfigEntry<bool> DismantleTab = null!;
    internal static BepInEx.Configuration.ConfigEntry<bool> VneiCategories = null!;
    internal static BepInEx.Configuration.ConfigEntry<bool> DebugLog = null!;
    internal static BepInEx.Configuration.ConfigEntry<int> Sort = null!;
    internal static BepInEx.Configuration.ConfigEntry<int> DismantlePercent = null!;
    internal static BepInEx.Configuration.ConfigEntry<int> Columns = null!;
    internal static BepInEx.Configuration.ConfigEntry<int> Rows = null!;
    internal static BepInEx.Configuration.ConfigEntry<int> CategoriesInRow = null!;
    internal static BepInEx.Configuration.ConfigEntry<int> Look = null!;
    internal static BepInEx.Configuration.ConfigEntry<int> WindowWidth = null!;
    internal static BepInEx.Configuration.ConfigEntry<int> WindowHeight = null!;
    internal static BepInEx.Configuration.ConfigEntry<int> WindowRaise = null!;
    internal static BepInEx.Configuration.ConfigEntry<int> CardWidth = null!;
    internal static BepInEx.Configuration.ConfigEntry<int> TextSize = null!;
    internal static BepInEx.Configuration.ConfigEntry<int> VneiSort = null!;
    internal static readonly int[] TextSizes = { 80, 90, 100, 110, 120, 130, 140, 150 };

    internal const float NarrowWidth = 640f;
    internal const float WideWidth = 940f;

    private void Awake() {
        log = Logger;
        Cfg = Config;
        Folder = System.IO.Path.GetDirectoryName(Info.Location)!;
        Enabled = Config.Bind("General", "Enabled", true,
            "The new crafting window. Off - the game's own (after a restart).\nНовое окно ремесла. Выключено — родное окно игры (после перезапуска).");
        Wide = Config.Bind("General", "Wide", false,
            "The default window wide (more room for the grid and the card) instead of narrow, as wide as the character's strip; both run from under the strip to the screen's bottom. The size set by dragging the window's edges ([Window]) comes over it.\nОкно по умолчанию широкое (больше места сетке и карточке) вместо узкого шириной с полосу персонажа; оба — от полосы до низа экрана. Размер, заданный перетаскиванием краёв окна ([Window]), важнее.");
        // The width gets a one-line input in the configuration manager in place of the horizontal slider
        var sized = new ConfigurationManagerAttributes { CustomDrawer = SizeDrawer };
        WindowWidth = Config.Bind("Window", "Width", 0,
            new BepInEx.Configuration.ConfigDescription(
                "The window's width on the interface canvas, set by dragging its left or right edge; 0 - the default. Kept within the screen. A double click on an edge or a corner of the window: the default size.\nШирина окна в единицах интерфейса, задаётся перетаскиванием левого или правого края; 0 — по умолчанию. Не шире экрана. Двойной щелчок по краю или углу окна — размер по умолчанию.",
                null, sized));
        WindowHeight = Config.Bind("Window", "Height", 0,
            "The window's height, set by dragging its top or bottom edge; 0 - the default (from under the character's strip to the screen's bottom).\nВысота окна, задаётся перетаскиванием верхнего или нижнего края; 0 — по умолчанию (от полосы персонажа до низа экрана).");
        WindowRaise = Config.Bind("Window", "Raise", 0,
            "How far the window's top stands above its default place under the character's strip (its top edge dragged up). Over the strip, the strip folds into a bar with the player's name and an arrow.\nНа сколько верх окна выше своего места под полосой персонажа (верхний край вытянут вверх). Если окно заходит на полосу, она сворачивается в полоску с именем игрока и стрелкой.");
        CardWidth = Config.Bind("Window", "CardWidth", 0,
            "The width of the chosen item's card (the window's right part), set by dragging the border between the grid and the card; 0 - the default. A double click on the border: the default.\nШирина карточки выбранного предмета (правая часть окна), задаётся перетаскиванием границы между сеткой и карточкой; 0 — по умолчанию. Двойной щелчок по границе — по умолчанию.");
        TextSize = Config.Bind("Window", "TextSize", 100,
            new BepInEx.Configuration.ConfigDescription(
                "The size of the texts in the window (the cards, the description, the stats, the resources, the categories), in percent (− N + under the grid).\nРазмер текста в окне (карточки, описание, характеристики, ресурсы, категории), в процентах (− N + под сеткой).",
                new BepInEx.Configuration.AcceptableValueList<int>(TextSizes)));
        Look = Config.Bind("General", "Look", 1,
            new BepInEx.Configuration.ConfigDescription(
                "The window's surfaces: 0 the sketch cut into textures, 1 the game's own panels, buttons and frames (the icons of the sketch in both). After a restart.\nПоверхности окна: 0 — нарезка эскиза, 1 — родные панели, кнопки и рамки игры (значки эскиза в обоих). После перезапуска.",
                new BepInEx.Configuration.AcceptableValueRange<int>(0, 1)));
        CentreStrip = Config.Bind("General", "CentreCharacterStrip", true,
            "The game's character strip (name, texts, skills, trophies) centred over the window.\nРодная полоса персонажа (имя, записи, навыки, трофеи) — по центру над окном.");
        Columns = Config.Bind("Grid", "Columns", 4,
            new BepInEx.Configuration.ConfigDescription("Cards in a row of the grid.\nКарточек в ряду сетки.",
                new BepInEx.Configuration.AcceptableValueRange<int>(3, 8)));
        Rows = Config.Bind("Grid", "Rows", 5,
            new BepInEx.Configuration.ConfigDescription("Rows of cards on a page.\nРядов карточек на странице.",
                new BepInEx.Configuration.AcceptableValueRange<int>(3, 8)));
        ShowPreview = Config.Bind("Card", "ShowPreview", true,
            "The item's picture over its card in the grid view (the tick on the card); the list view always shows it.\nКартинка предмета в карточке в режиме сетки (галочка на карточке); в режиме списка она есть всегда.");
        Portrait3D = Config.Bind("Card", "Portrait3D", true,
            "A live turning model of the item in the card (else the game's icon).\nЖивая поворотная модель предмета в карточке (иначе — значок игры).");
        OnlyAvailable = Config.Bind("Filter", "OnlyAvailable", false,
            "Show only recipes you can craft now (the tick in the window).\nПоказывать только то, что можно создать сейчас (галочка в окне).");
        ListView = Config.Bind("Filter", "ListView", false,
            "Recipes as a list instead of a grid (the switch in the window).\nРецепты списком вместо сетки (переключатель в окне).");
        FavouritesOnly = Config.Bind("Filter", "FavouritesOnly", false,
            "Show only favourites (the star in the window).\nПоказывать только избранное (звезда в окне).");
        // The upper bound follows Sorting.Names, so a new sort name widens the accepted range.
        Sort = Config.Bind("Filter", "Sort", 0,
            new BepInEx.Configuration.ConfigDescription(
                "Sorting: 0 default (craftable first), 1 by name, 2 by station level, 3 by biome, 4 by weight.\nСортировка: 0 — по умолчанию (сначала доступные), 1 — по имени, 2 — по уровню станции, 3 — по биому, 4 — по весу.",
                new BepInEx.Configuration.AcceptableValueRange<int>(0, Sorting.Names.Length - 1)));
        CategoriesInRow = Config.Bind("Filter", "CategoriesInRow", 7,
            new BepInEx.Configuration.ConfigDescription(
                "Category buttons in the row; the More button turns the row to the next ones.\nКнопок категорий в ряду; кнопка «Ещё» листает ряд дальше.",
                new BepInEx.Configuration.AcceptableValueRange<int>(4, 13)));
        DismantleTab = Config.Bind("Dismantle", "Enabled", true,
            "The Dismantle tab. Off - no tab and no dismantling.\nВкладка «Разобрать». Выключено — вкладки нет и разбирать нельзя.");
        DismantlePercent = Config.Bind("Dismantle", "ReturnPercent", 50,
            new BepInEx.Configuration.ConfigDescription(
                "Part of the resources (of every quality level) returned when an item is dismantled, rounded down.\nДоля ресурсов (за все уровни качества), возвращаемая при разборке предмета, с округлением вниз.",
                new BepInEx.Configuration.AcceptableValueRange<int>(0, 100)));
        VneiCategories = Config.Bind("VNEI", "OurCategories", false,
            "On the VNEI tab: our categories (the window's row, as on Craft and Upgrade) over VNEI's browser; off - VNEI's own types alone. Only with VNEI installed.\nНа вкладке VNEI: наши категории (ряд окна, как на «Создать» и «Улучшить») над браузером VNEI; выключено — только его собственные типы. Только при установленном VNEI.");
        VneiSort = Config.Bind("VNEI", "Sort", 0,
            new BepInEx.Configuration.ConfigDescription(
                "The order of VNEI's items on the VNEI tab: 0 VNEI's own, 1 by name, 2 by station level, 3 by biome, 4 by weight (‹ › on the tab).\nПорядок предметов VNEI на вкладке VNEI: 0 — как у VNEI, 1 — по имени, 2 — по уровню станции, 3 — по биому, 4 — по весу (‹ › на вкладке).",
                new BepInEx.Configuration.AcceptableValueList<int>(new[] { 0, 1, 2, 3, 4 })));
        DebugLog = Config.Bind("Advanced", "DebugLog", false, "More details in the log.\nПодробности в журнал.");

        // Order matters here: Enabled and Advanced return before anything else. Wide resizes the
        // window just as the Window section does.
        void SettingChanged(object _, BepInEx.Configuration.SettingChangedEventArgs args) {
            var entry = args.ChangedSetting;
            // Enabled takes a restart; Advanced never changes the window
            if (entry.Definition.Section == "Advanced" || entry == Enabled) return;
            // The window's size, the width's modes and the categories' row resize the ready window in place
            if (entry.Definition.Section == "Window" || entry == Wide || entry == CategoriesInRow) Window.Resize();
            // The VNEI choices rebuild the tab in place (the switch, the sorting)
            else if (entry.Definition.Section == "VNEI") Window.VneiChoices();
            // The rest (columns, rows, the other filters, dismantle, card) rebuild the shown page on the spot
            else Window.Refresh();
        }
        Config.SettingChanged += SettingChanged;

        // Patching comes after every entry is bound, so patched code finds the configuration
        // ready.
        new Harmony(Guid).PatchAll(typeof(Plugin).Assembly);
        Log($"CraftMenu {Version}");
    }

    private void OnDestroy() {
        // This releases the preview's stage and texture together with the plugin.
        Preview.Clear();
    }

    /// <summary>
    /// A size's value in the configuration manager (the size control's column), one line in place of
    /// the horizontal slider; the button below restores the default size, as the double click on the window does.
    /// </summary>
    private static void SizeDrawer(BepInEx.Configuration.ConfigEntryBase entry) {
        // This drawer is only attached to int entries; the cast fails for any other type.
        var cfg = (BepInEx.Configuration.ConfigEntry<int>)entry;
        // Text that is not a number, or a negative value, is ignored, and the field shows the
        // stored value again on the next pass. The value is only written when it actually changes.
        if (int.TryParse(GUILayout.TextField(cfg.Value.ToString(), GUILayout.Width(80f)), out var value) && value >= 0 && value != cfg.Value) {
            cfg.Value = value;
        }
        if (GUILayout.Button(T("Размер по умолчанию", "Default size"), GUILayout.ExpandWidth(false)))
            Window.DefaultSize();
    }

    /// <summary>
    /// Before Localization exists, this is false, so texts come out in English.
    /// </summary>
    internal static bool Russian => Localization.instance != null && Localization.instance.GetSelectedLanguage() == "Russian";
    internal static string T(string ru, string en) => Russian ? ru : en;
    internal static void Log(string text) => log?.LogInfo(text);
    internal static void Warn(string text) => log?.LogWarning(text);
    /// <summary>
    /// This is null-safe before Awake has bound DebugLog.
    /// </summary>
    internal static void Debug(string text) { if (DebugLog != null && DebugLog.Value) log?.LogInfo(text); }

}

/// <summary>
/// A configuration entry's attributes in the configuration manager; the drawer replaces the column
/// with its own control.
/// </summary>
internal sealed class ConfigurationManagerAttributes
{
    public System.Action<BepInEx.Configuration.ConfigEntryBase> CustomDrawer;
}

/// <summary>
/// A 3D preview of an inventory item in a picture: a copy of the game's world model turning in its place
/// on a stage far to the side of the world, under a camera and lights of its own that see only its layer;
/// the picture comes back to draw in any canvas.
/// </summary>
internal static class Preview
{
    static GameObject rig = null!, model = null!;
    static Camera cam = null!;
    static Light light = null!, fill = null!;
    static RenderTexture live = null!;
    static string shown = null!;
    static float yaw;
    static Vector3 centre;
    static float radius;
    static bool empty;
    // Only a cell's preview reads the texture; the turning goes on every frame anyway
    static float sinceDrawn;
    /// <summary>
    /// Far below the world, so the stage stays apart from the scene's own geometry.
    /// </summary>
    static readonly Vector3 Place = new(0f, -20000f, 0f);
    static int layer = -1;

    /// <summary>
    /// The live picture; it turns while the item's shown.
    /// </summary>
    public static RenderTexture Texture => live;

    /// <summary>
    /// A layer nothing in the world uses; 31 when there is none free.
    /// </summary>
    static int Layer() {
        if (layer >= 0) return layer;
        // Layers 0 to 7 are Unity's built-in layers, so the search runs down from 31 to 8. The
        // first unnamed one is cached for the whole session.
        for (int i = 31; i >= 8; i--) {
            if (string.IsNullOrEmpty(LayerMask.LayerToName(i))) return layer = i;
        }
        return layer = 31;
    }

    /// <summary>
    /// The stage, once: a camera and lights pointed only at the model's layer.
    /// </summary>
    static void Setup() {
        // Clear nulls the rig, so the next Show builds the stage again.
        if (rig != null) return;
        rig = new GameObject("CraftMenu preview");
        // The stage outlives scene loads, so it is built only once per session unless Clear runs.
        UnityEngine.Object.DontDestroyOnLoad(rig);
        rig.transform.position = Place;

        var camObj = new GameObject("camera");
        camObj.transform.SetParent(rig.transform, false);
        cam = camObj.AddComponent<Camera>();
        cam.enabled = false; // rendered by hand, into its own texture, frame by frame
        cam.cullingMask = 1 << Layer();
        cam.clearFlags = CameraClearFlags.SolidColor;
        // The clear colour is fully transparent, so the picture draws over any background.
        cam.backgroundColor = new Color(0, 0, 0, 0);
        cam.fieldOfView = 28f;
        cam.nearClipPlane = 0.05f;
        cam.farClipPlane = 200f;
        cam.allowHDR = false;
        cam.allowMSAA = true;
        cam.useOcclusionCulling = false; // tiny target, the rare pixel not worth a query

        var lightObj = new GameObject("light");
        lightObj.transform.SetParent(rig.transform, false);
        light = lightObj.AddComponent<Light>();
        light.type = LightType.Directional;
        light.intensity = 1.1f;
        light.color = new Color(1f, 0.95f, 0.88f);
        light.cullingMask = 1 << Layer();
        light.shadows = LightShadows.None;
        light.enabled = false; // held until its frame is drawn
        // A second, dimmer light from the other side, for what the first leaves in shadow
        var fillObj = new GameObject("fill");
        fillObj.transform.SetParent(rig.transform, false);
        fill = fillObj.AddComponent<Light>();
        fill.type = LightType.Directional;
        fill.intensity = 0.45f;
        fill.color = new Color(0.75f, 0.82f, 1f);
        fill.cullingMask = 1 << Layer();
        fill.shadows = LightShadows.None;
        fill.enabled = false;
    }

    /// <summary>
    /// A copy of the prefab's renderers alone, each at its place in the prefab, on the stage's layer;
    /// the lower levels of detail are left out.
    /// </summary>
    static GameObject Copy(GameObject prefab) {
        var holder = new GameObject("model " + prefab.name) { layer = Layer() };
        holder.transform.SetParent(rig.transform, false);
        // What a level below the first holds is dropped, unless the first level holds it too
        var skip = new HashSet<Transform>();
        foreach (var group in prefab.GetComponentsInChildren<LODGroup>(true)) {
            var lods = group.GetLODs();
            for (int l = 1; l < lods.Length; l++) {
                foreach (var r in lods[l].renderers) {
                    // Renderers that the first level also lists are kept, even when a lower level
                    // holds them too.
                    if (r == null || System.Array.Exists(lods[0].renderers, x => x == r)) continue;
                    skip.Add(r.transform);
                }
            }
        }
        // Each part placed relative to the prefab's root
        var align = prefab.transform.worldToLocalMatrix;
        foreach (var r in prefab.GetComponentsInChildren<Renderer>(true)) {
            // Only mesh renderers are copied. A skinned mesh is drawn through a plain MeshRenderer
            // from its shared mesh.
            if (r is not MeshRenderer && r is not SkinnedMeshRenderer) continue;
            // GetComponentsInChildren(true) also returns inactive parts, so disabled renderers and
            // parts under inactive parents are dropped here.
            if (!r.enabled || !On(r.transform, prefab.transform) || Skipped(r.transform, skip)) continue;
            var mesh = r is SkinnedMeshRenderer skin ? skin.sharedMesh : r.GetComponent<MeshFilter>()?.sharedMesh;
            if (mesh == null) continue;
            var copy = new GameObject(r.name) { layer = Layer() };
            copy.transform.SetParent(holder.transform, false);
            var m = align * r.transform.localToWorldMatrix;
            // Position, rotation and scale are taken apart from one matrix, so any shear in the
            // hierarchy is not carried over.
            copy.transform.localPosition = m.GetColumn(3);
            copy.transform.localRotation = m.rotation;
            copy.transform.localScale = m.lossyScale;
            copy.AddComponent<MeshFilter>().sharedMesh = mesh;
            var rend = copy.AddComponent<MeshRenderer>();
            rend.sharedMaterials = r.sharedMaterials;
            rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            rend.receiveShadows = false;
        }
        return holder;
    }

    /// <summary>
    /// A part is on when it and each parent up to the prefab's root is active.
    /// </summary>
    static bool On(Transform t, Transform root) {
        // The walk stops at the root. A transform outside the root is checked all the way to the
        // scene's top.
        for (; t != null; t = t.parent) {
            if (!t.gameObject.activeSelf) return false;
            if (t == root) break;
        }
        return true;
    }

    /// <summary>
    /// Inside one of the parts set to be left out of the copy: its own or an ancestor's.
    /// </summary>
    static bool Skipped(Transform t, HashSet<Transform> skip) {
        for (; t != null; t = t.parent) if (skip.Contains(t)) return true;
        return false;
    }

    /// <summary>
    /// Where the model's extent sits, where it turns about, how wide it is, for the camera to frame —
    /// and whether it is long and thin (a stick, a spear) rather than a mass.
    /// </summary>
    static void Measure(GameObject root) {
        // The turn is reset first, so the bounds are taken in the model's own axes. The centre is
        // then stored in local space so it follows every later turn.
        root.transform.localRotation = Quaternion.identity;
        var renderers = root.GetComponentsInChildren<Renderer>();
        empty = renderers.Length == 0;
        // With no renderers, the bounds fall back to a 0.2 cube, so the radius and centre still
        // hold numbers. The empty flag then hides the model.
        var bounds = renderers.Length != 0 ? renderers[0].bounds : new Bounds(root.transform.position, Vector3.one * 0.2f);
        foreach (var r in renderers) bounds.Encapsulate(r.bounds);
        centre = root.transform.InverseTransformPoint(bounds.center);
        // The radius floor of 0.05 keeps the camera distance and clip planes from collapsing to
        // zero.
        radius = Mathf.Max(bounds.extents.magnitude, 0.05f);
        // A long item stands its longest axis up, tilted
        var size = bounds.extents;
        var axis = Mathf.Max(size.x, Mathf.Max(size.y, size.z));
        // This is the middle extent: the sum less the largest and the smallest. For example,
        // extents (0.1, 1.2, 0.15) give axis 1.2 and rest 0.15. Since 1.2 > 0.15 × 1.6, the item
        // is posed as long.
        var rest = size.x + size.y + size.z - axis - Mathf.Min(size.x, Mathf.Min(size.y, size.z));
        pose = Quaternion.identity;
        if (axis > rest * 1.6f) {
            // The longest extent picks the axis to stand up; on a tie, x wins over y and y over z.
            var thin = size.x >= size.y && size.x >= size.z ? Vector3.right : size.y >= size.z ? Vector3.up : Vector3.forward;
            // The longest axis is turned to vertical, then tilted 35 degrees about forward so it
            // fits the square picture at a slant.
            pose = Quaternion.AngleAxis(-35f, Vector3.forward) * Quaternion.FromToRotation(thin, Vector3.up);
        }
    }

    /// <summary>
    /// The model at a turn, the camera slightly above it and back far enough for the whole of it.
    /// </summary>
    static Quaternion pose = Quaternion.identity;
    static void Frame(GameObject root, float turn) {
        // The turn about the vertical over the item's own pose
        root.transform.localRotation = Quaternion.Euler(0f, turn, 0f) * pose;
        var look = root.transform.TransformPoint(centre);
        // This is the distance at which a sphere of this radius fills the vertical field, pulled
        // in by 15%. With a field of 28 degrees and a radius of 0.5: 0.5 / sin 14° ≈ 2.07, and ×
        // 0.85 ≈ 1.76.
        var fit = radius / Mathf.Sin(cam.fieldOfView * 0.5f * Mathf.Deg2Rad) * 0.85f;
        // The camera 18 degrees above the model's centre
        var turning = Quaternion.Euler(18f, 180f, 0f) * Vector3.back;
        cam.transform.position = look + turning * fit;
        cam.transform.LookAt(look);
        // Near and far hug the model at 1.5 radii on either side of the distance, with near kept
        // at 0.02 or more. With radius 0.5 and distance 1.76, that gives about 1.01 to 2.51.
        cam.nearClipPlane = Mathf.Max(0.02f, fit - radius * 1.5f);
        cam.farClipPlane = fit + radius * 1.5f;
    }

    /// <summary>
    /// Show the prefab's model turning, at the texture size for a picture this big on screen;
    /// false when it has no form to show.
    /// </summary>
    public static bool Show(GameObject prefab, float pixels) {
        if (prefab == null) { Hide(); return false; }
        Setup();
        // Multiples of 64 from 128 to 512, so the texture is rarely rebuilt
        var size = Mathf.Clamp(Mathf.CeilToInt(pixels / 64f) * 64, 128, 512);
        // The texture is only rebuilt when the size class changes. It is released before it is
        // destroyed.
        if (live != null && live.width != size) {
            live.Release();
            UnityEngine.Object.Destroy(live);
            live = null!;
        }
        if (live == null) {
            live = new RenderTexture(size, size, 24, RenderTextureFormat.ARGB32) {
                antiAliasing = 2, name = "CraftMenu preview",
            };
            live.Create();
        }
        // The copy is keyed by the prefab's name, so another prefab with the same name reuses it.
        // A copy destroyed from outside compares equal to null and is rebuilt.
        if (shown != prefab.name || model == null) {
            if (model != null) UnityEngine.Object.Destroy(model);
            model = Copy(prefab);
            Measure(model);
            shown = prefab.name;
            // The same starting side each time
            yaw = -30f;
        }
        // This is checked on reuse too, so an item without meshes is hidden every time it is asked
        // for.
        if (empty) { Hide(); return false; }
        model.SetActive(true);
        // Starting above the 1/24 s step makes the next Update draw at once, so a new item never
        // shows a stale frame.
        sinceDrawn = 1f;
        return true;
    }

    /// <summary>
    /// The shader properties of the game's lighting, and the stage's own light and ambient
    /// that replace them, without the fog, while the model is drawn.
    /// </summary>
    static readonly int sunDir = Shader.PropertyToID("_SunDir");
    static readonly int sunColor = Shader.PropertyToID("_SunColor");
    static readonly int ambientColor = Shader.PropertyToID("_AmbientColor");
    static readonly int wet = Shader.PropertyToID("_Wet");
    static readonly Color Key = new(0.9f, 0.87f, 0.82f);
    static readonly Color Ambient = new(0.46f, 0.46f, 0.48f);

    /// <summary>
    /// Hides the model until it is shown again.
    /// </summary>
    public static void Hide() {
        if (model != null) model.SetActive(false);
    }

    public static void Update(float dt) {
        if (model == null || !model.activeSelf || cam == null) return;
        // 24 degrees a second is one full turn in 15 seconds.
        yaw += dt * 24f;
        // Enough motion to read, without the monitor's full frame rate all along
        sinceDrawn += dt;
        // Yaw still advances every frame, but the picture is drawn at most 24 times a second. At
        // 144 frames per second, that is about every sixth frame.
        if (sinceDrawn < 1f / 24f) return;
        sinceDrawn = 0f;
        Frame(model, yaw);
        Render(live);
    }

    /// <summary>
    /// The model frames at its turn to the picture.
    /// </summary>
    static void Render(RenderTexture target) {
        // This local hides the static pose field. The key light is set from the camera's rotation,
        // 30 degrees down and 35 aside, so the lighting stays fixed while the model turns under
        // it.
        var pose = cam.transform.rotation * Quaternion.Euler(30f, -35f, 0f);
        if (light != null) light.transform.rotation = pose;
        if (fill != null) fill.transform.rotation = cam.transform.rotation * Quaternion.Euler(10f, 145f, 0f);
        // The fog, ambient and global shader values are saved first, then put back in finally.
        // This way the game's own rendering never keeps the stage's lighting, even when Render
        // throws.
        bool fog = RenderSettings.fog;
        var mode = RenderSettings.ambientMode;
        var ambient = RenderSettings.ambientLight;
        // The game's light kept in the shared shader properties as well
        var sun = Shader.GetGlobalVector(sunDir);
        var sunTint = Shader.GetGlobalColor(sunColor);
        var sky = Shader.GetGlobalColor(ambientColor);
        var soak = Shader.GetGlobalFloat(wet);
        RenderSettings.fog = false;
        RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat;
        RenderSettings.ambientLight = Ambient;
        // The sun value is the opposite of the key light's forward, so it points from the model
        // toward the light.
        Shader.SetGlobalVector(sunDir, -(pose * Vector3.forward));
        Shader.SetGlobalColor(sunColor, Key);
        Shader.SetGlobalColor(ambientColor, Ambient);
        // Wetness is zeroed, so the model looks the same whatever its value in the world.
        Shader.SetGlobalFloat(wet, 0f);
        try {
            // Both lights are on only for this render
            if (light != null) light.enabled = true;
            if (fill != null) fill.enabled = true;
            cam.targetTexture = target;
            cam.Render();
        } finally {
            if (light != null) light.enabled = false;
            if (fill != null) fill.enabled = false;
            RenderSettings.fog = fog;
            RenderSettings.ambientMode = mode;
            RenderSettings.ambientLight = ambient;
            Shader.SetGlobalVector(sunDir, sun);
            Shader.SetGlobalColor(sunColor, sunTint);
            Shader.SetGlobalColor(ambientColor, sky);
            Shader.SetGlobalFloat(wet, soak);
            cam.targetTexture = null;
        }
    }

    /// <summary>
    /// Clears the stage and returns false.
    /// </summary>
    public static bool ClearAndFalse() {
        Clear();
        return false;
    }

    public static void Clear() {
        // Destroying the rig also removes the camera, the lights and the model under it. The
        // texture is not a child of the rig, so it is freed on its own.
        if (rig != null) UnityEngine.Object.Destroy(rig);
        if (live != null) {
            live.Release();
            UnityEngine.Object.Destroy(live);
        }
        // The yaw, the pose and the cached layer survive a Clear; only the stage and the texture
        // are rebuilt.
        rig = null!; model = null!; cam = null!; live = null!; shown = null!;
    }

}
