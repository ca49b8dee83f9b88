/*
 * Stand-in for Unity's UI packages (UnityEngine.UI and UnityEngine.EventSystems): plain components
 * that hold what the plug-in sets. Nothing is laid out or drawn; the example host delivers pointer
 * events by calling the handler interfaces.
 */
namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
    }

    public class Image : Graphic
    {
        public enum Type { Simple }

        public Sprite sprite;
        public Type type;
        public bool preserveAspect;
    }

    /// <summary>
    /// Only stored in this stub: no child is positioned or sized, whereas Unity's layout groups set
    /// their children's rects from padding, spacing and alignment.
    /// </summary>
    public class LayoutGroup : Behaviour
    {
        public RectOffset padding = new RectOffset(0, 0, 0, 0);
        public TextAnchor childAlignment;
    }

    public class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childControlWidth, childControlHeight, childForceExpandWidth = true, childForceExpandHeight = true;
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible, FixedColumnCount }

        public Vector2 cellSize, spacing;
        public Constraint constraint;
        public int constraintCount;
    }

    public class LayoutElement : Behaviour
    {
        public bool ignoreLayout;
        public float minHeight = -1f, preferredHeight = -1f, preferredWidth = -1f, flexibleHeight = -1f, flexibleWidth = -1f;
    }

    public class ContentSizeFitter : Behaviour
    {
        public enum FitMode { Unconstrained, PreferredSize }

        /// <summary>
        /// Only stored in this stub: the rect keeps its size, whereas Unity's fitter resizes it to
        /// its content's preferred size.
        /// </summary>
        public FitMode verticalFit;
    }

    public class RectMask2D : Behaviour { }

    public struct Navigation
    {
        public enum Mode { None }

        public Mode mode;
    }

    public class Scrollbar : Behaviour
    {
        public enum Direction { BottomToTop = 2 }

        public RectTransform handleRect;
        public Graphic targetGraphic;
        public Direction direction;
        public Navigation navigation;
    }

    public class ScrollRect : Behaviour
    {
        public enum MovementType { Clamped = 2 }
        public enum ScrollbarVisibility { AutoHide = 1 }

        public RectTransform viewport, content;
        public bool horizontal = true;
        public MovementType movementType;
        public float scrollSensitivity = 1f;
        public Scrollbar verticalScrollbar;
        public ScrollbarVisibility verticalScrollbarVisibility;
        /// <summary>1 is the top of the content, 0 the bottom.</summary>
        public float verticalNormalizedPosition;
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public enum InputButton { Left, Right, Middle }

        public InputButton button;
    }

    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
}
