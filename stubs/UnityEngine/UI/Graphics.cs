// Stand-in for Unity UI: Graphic and the Image and RawImage that draw on a canvas.
namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        /// <summary>
        /// Unity also has Sliced and Tiled types and more fill methods and origins; only these are
        /// kept.
        /// </summary>
        public enum Type { Simple, Filled }
        public enum FillMethod { Horizontal, Radial360 }
        public enum OriginHorizontal { Left }

        float _fillAmount = 1f;
        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public int fillOrigin { get; set; }
        public float fillAmount { get => _fillAmount; set => _fillAmount = Mathf.Clamp01(value); }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }
}
