// Stand-in for TextMesh Pro (TMPro): texts, font assets and the input field, with the keyboard's calls for the host. Not TextMesh Pro's code.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro;

public enum TextAlignmentOptions {
    TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight, MidlineLeft, Midline, MidlineRight,
}

[Flags]
public enum FontStyles { Normal = 0, Bold = 1, Italic = 2 }

public enum TextWrappingModes { NoWrap, Normal, PreserveWhitespace, PreserveWhitespaceNoWrap }

public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page, Linked }

public class TMP_FontAsset : ScriptableObject { }

public class TMP_Text : Graphic {
    public string text { get; set; } = "";
    public TMP_FontAsset font;
    public Material fontSharedMaterial;
    public float fontSize = 36f, fontSizeMin = 18f, fontSizeMax = 72f;
    public bool enableAutoSizing;
    public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
    public FontStyles fontStyle;
    public TextWrappingModes textWrappingMode = TextWrappingModes.Normal;
    public TextOverflowModes overflowMode;
    public bool richText = true;
}

public class TextMeshProUGUI : TMP_Text { }

/// Its text shows in textComponent, the placeholder only while it is empty.
public class TMP_InputField : Selectable {
    public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
    public class SubmitEvent : UnityEvent<string> { }
    public class OnChangeEvent : UnityEvent<string> { }
    public class SelectionEvent : UnityEvent<string> { }

    public SubmitEvent onEndEdit = new(), onSubmit = new();
    public OnChangeEvent onValueChanged = new();
    public SelectionEvent onSelect = new(), onDeselect = new();
    public int characterLimit;
    public ContentType contentType;
    public RectTransform textViewport;
    public TMP_Text textComponent;
    public Graphic placeholder;
    private string current = "";
    [field: NonSerialized] public bool isFocused { get; private set; }

    public string text {
        get => current;
        set {
            bool changed = current != (value ?? "");
            SetTextWithoutNotify(value);
            if (changed) onValueChanged.Invoke(current);
        }
    }

    public void SetTextWithoutNotify(string input) {
        current = input ?? "";
        if (textComponent != null) textComponent.text = current;
        if (placeholder != null) placeholder.enabled = current.Length == 0;
    }

    [NonSerialized] private bool selected;

    /// The keyboard comes to the field, its text selected, so the first key typed replaces it.
    public void ActivateInputField() {
        isFocused = true;
        selected = true;
        onSelect.Invoke(current);
    }

    /// Each char as if typed at the end: a number field keeps digits and a leading '-', the limit caps it.
    public void Type(string chars) {
        foreach (char c in chars) {
            string was = selected ? "" : current;
            selected = false;
            if (characterLimit > 0 && was.Length >= characterLimit) return;
            if (contentType == ContentType.IntegerNumber && !char.IsDigit(c) && !(c == '-' && was.Length == 0)) continue;
            text = was + c;
        }
    }

    /// The edit ends and the keyboard goes.
    public void DeactivateInputField() {
        isFocused = false;
        onEndEdit.Invoke(current);
        onDeselect.Invoke(current);
    }
}
