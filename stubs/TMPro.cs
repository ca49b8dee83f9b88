/*
 * Stand-in for TextMeshPro (TMPro): a text component that holds what the plug-in sets, with the
 * enums and settings it names. Nothing is drawn.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { Left, Center, Right, BottomLeft, BottomRight }
    public enum TextWrappingModes { NoWrap, Normal }
    public enum TextOverflowModes { Overflow, Ellipsis }
    public enum FontStyles { Normal, Bold }

    public class TMP_FontAsset : Object { }

    public static class TMP_Settings
    {
        public static TMP_FontAsset defaultFontAsset;
    }

    public class TextMeshProUGUI : Graphic
    {
        public string text = "";
        public TMP_FontAsset font;
        public float fontSize = 36f, fontSizeMin, fontSizeMax, outlineWidth;
        public TextAlignmentOptions alignment;
        public bool richText = true, enableAutoSizing;
        public TextWrappingModes textWrappingMode;
        public TextOverflowModes overflowMode;
        public FontStyles fontStyle;
        public Color32 outlineColor;
    }
}
