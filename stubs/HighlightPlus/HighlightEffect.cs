// Stand-in for Highlight Plus: HighlightEffect, whose hit flash draws nothing.
using UnityEngine;

namespace HighlightPlus
{
    public class HighlightEffect : MonoBehaviour
    {
        public void HitFX() { }
    }
}
