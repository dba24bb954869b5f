// Stand-in for the Unity engine's UI (UnityEngine.UI: Graphic, Text, Image, RectMask2D, Button).
// Plain: nothing is drawn or masked; the player draws the texts as characters.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Text : Graphic
    {
        public string text = "";
        public Font font;
        public int fontSize = 14;
        public TextAnchor alignment;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class RectMask2D : MonoBehaviour { }

    /// <summary>The host presses it; onClick runs only while the button's object is active.</summary>
    public class Button : MonoBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }
}
