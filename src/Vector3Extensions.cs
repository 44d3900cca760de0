/*
 * Returns a copy of the vector with only y replaced, so (1, 2, 3).WithY(0) gives (1, 0, 3).
 */
namespace TheRebirthKnight
{
    using UnityEngine;

    internal static class Vector3Extensions
    {
        public static Vector3 WithY(this Vector3 v, float y) => new(v.x, y, v.z);
    }
}
