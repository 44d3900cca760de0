// Stand-in for TextMesh Pro: text graphics (TMP_Text, TextMeshProUGUI), font assets and alignment.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { Left, Center }

    public class TMP_FontAsset : ScriptableObject { }

    public class TMP_Text : Graphic
    {
        public string text { get; set; } = "";
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.Left;
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        /// <summary>
        /// Empty here: no mesh or text layout is ever generated.
        /// </summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
