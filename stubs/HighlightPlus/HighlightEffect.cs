// Stand-in for Highlight Plus: HighlightEffect, whose hit flash is recorded rather than drawn.
using UnityEngine;

namespace HighlightPlus
{
    public class HighlightEffect : MonoBehaviour
    {
        public int hitCount;
        public float lastHitTime = -1f;
        public void HitFX() { hitCount++; lastHitTime = Time.time; }
    }
}
