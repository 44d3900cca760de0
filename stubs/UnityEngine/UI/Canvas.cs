// Stand-in for the Unity engine's UI core: Canvas, CanvasGroup, RectTransform, and the Sprite and Texture assets.
namespace UnityEngine
{
    public class Sprite : Object { }
    public class Texture : Object { }

    public sealed class Canvas : Behaviour
    {
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        float _alpha = 1f;
        public float alpha { get => _alpha; set => _alpha = Mathf.Clamp01(value); }
        public bool blocksRaycasts { get; set; } = true;
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        // Offset from the anchors, kept in localPosition's x and y.
        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
        // Size = sizeDelta plus the parent's size times the spread of the anchors.
        public Rect rect
        {
            get
            {
                float w = sizeDelta.x, h = sizeDelta.y;
                if (parent is RectTransform p)
                {
                    Rect pr = p.rect;
                    w += (anchorMax.x - anchorMin.x) * pr.width;
                    h += (anchorMax.y - anchorMin.y) * pr.height;
                }
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }
    }
}
