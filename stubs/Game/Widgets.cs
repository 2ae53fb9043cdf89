// Stand-in for the game's own small UI parts (UITooltip, ButtonSfx, InventoryGrid, GuiBar, UIGamePad, VariantDialog,
// TextInput, GUIFramework.GuiInputField) and the helper that builds them. Not the game's code.
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

// The text a part shows when hovered; drawing the tip is the engine side's, not done here.
public class UITooltip : MonoBehaviour
{
    public GameObject m_tooltipPrefab;
    public string m_text = "";
}

// A button's sounds; none are played here.
public class ButtonSfx : MonoBehaviour
{
    public GameObject m_sfxPrefab, m_sfxPrefabVibrationOnly, m_selectSfxPrefab, m_selectSfxPrefabVibrationOnly;
}

public class InventoryGrid : MonoBehaviour
{
    public GameObject m_elementPrefab;
}

public class GuiBar : MonoBehaviour
{
    public RectTransform m_bar;
}

// A gamepad hint.
public class UIGamePad : MonoBehaviour
{
}

// The style picker: a button per variant of an item.
public class VariantDialog : MonoBehaviour
{
    private readonly System.Collections.Generic.List<Button> buttons = new();

    public void Setup(ItemDrop.ItemData item)
    {
        gameObject.SetActive(true);
        int count = item.m_shared.m_variants;
        for (int i = 0; i < Mathf.Max(count, buttons.Count); i++)
        {
            if (i == buttons.Count) buttons.Add(Make(i));
            buttons[i].gameObject.SetActive(i < count);
            if (i >= count) continue;
            buttons[i].GetComponent<Image>().sprite = item.m_shared.m_icons[i];
            ((RectTransform)buttons[i].transform).anchoredPosition = new Vector2((i - (count - 1) / 2f) * 72f, 0f);
        }
    }

    private Button Make(int index)
    {
        var rt = Ui.Part(transform, "variant " + index, Vector2.zero, new Vector2(64f, 64f));
        return Ui.Button(rt, null, () =>
        {
            InventoryGui.instance.OnVariantSelected(index);
            gameObject.SetActive(false);
        });
    }
}

// The game's text entry panel (kept hidden): a one-line field that other parts copy.
public class TextInput : MonoBehaviour
{
    public static TextInput instance;
    public GUIFramework.GuiInputField m_inputField;

    private void Awake()
    {
        instance = this;
        var panel = Ui.Part(transform, "panel", Vector2.zero, new Vector2(420f, 80f));
        panel.gameObject.SetActive(false);
        var field = Ui.Part(panel, "InputField", Vector2.zero, new Vector2(400f, 40f));
        Image back = Ui.Picture(field, "input");
        m_inputField = field.gameObject.AddComponent<GUIFramework.GuiInputField>();
        m_inputField.targetGraphic = back;
        var area = Ui.Stretch(field, "Text Area");
        var placeholder = Ui.Text(Ui.Stretch(area, "Placeholder"), null, 16f);
        placeholder.text = "...";
        m_inputField.textViewport = area;
        m_inputField.textComponent = Ui.Text(Ui.Stretch(area, "Text"), null, 16f);
        m_inputField.placeholder = placeholder;
        Ui.Part(field, "gamepad", new Vector2(220f, 0f), new Vector2(30f, 30f)).gameObject.AddComponent<UIGamePad>();
    }
}

namespace GUIFramework
{
    public class GuiInputField : TMP_InputField
    {
    }
}

// Builds the parts: every part centred on its parent unless stretched, and blank named sprites.
internal static class Ui
{
    internal static RectTransform Part(Transform parent, string name, Vector2 position, Vector2 size)
    {
        var rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        rt.SetParent(parent, false);
        rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0.5f, 0.5f);
        rt.anchoredPosition = position;
        rt.sizeDelta = size;
        return rt;
    }

    internal static RectTransform Stretch(Transform parent, string name)
    {
        var rt = Part(parent, name, Vector2.zero, Vector2.zero);
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        return rt;
    }

    internal static Image Picture(RectTransform rt, string sprite)
    {
        var image = rt.gameObject.AddComponent<Image>();
        if (sprite != null) image.sprite = Blank(sprite);
        return image;
    }

    internal static Sprite Blank(string name)
    {
        var sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    internal static TextMeshProUGUI Text(RectTransform rt, TMP_FontAsset font, float size)
    {
        var text = rt.gameObject.AddComponent<TextMeshProUGUI>();
        text.font = font;
        text.fontSize = size;
        return text;
    }

    internal static Button Button(RectTransform rt, string sprite, UnityAction click)
    {
        var button = rt.gameObject.AddComponent<Button>();
        button.targetGraphic = Picture(rt, sprite);
        button.onClick.AddListener(click);
        return button;
    }
}
