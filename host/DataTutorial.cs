using UnityEngine;

namespace TheRebirthKnight.Host
{
    public static partial class Data
    {
        /// <summary>The tutorial's light skeleton: its kill is worth the first hero's heir threshold, so the trap's kill passes to the heir.</summary>
        public static EnemyStatsSO TutorialSkeletonStats() => Enemy("SkeletonLight", 60f, 10f, 3f, 3f, 1.5f, 300, 5);
    }
}
