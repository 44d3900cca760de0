/*
 * A projectile is set up through Init with its damage and target layers.
 */
using UnityEngine;

namespace TheRebirthKnight
{
    public interface IProjectile
    {
        void Init(float damage, LayerMask targetMask);
    }
}
