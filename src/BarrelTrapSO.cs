/*
 * Inspector asset holding the settings for one barrel trap: which layers count as player, enemy
 * and ground, the explosion effect and sound, spawn timing, and the explosion's damage, radius and
 * knockback.
 */
using UnityEngine;

namespace TheRebirthKnight
{
    [CreateAssetMenu(fileName = "BarrelTrapSO", menuName = "TheRebirthKnight/Traps/Barrel Trap")]
    public class BarrelTrapSO : ScriptableObject
    {
        [Header("Слои")]
        public LayerMask playerMask;
        public LayerMask enemyMask;
        public LayerMask groundMask;

        [Header("Визуал / Звук")]
        public GameObject explosionVFX;
        public AudioClip  explosionSound;

        [Header("Спавн")]
        public float spawnInterval = 4f;
        public float spawnDelay = 1f;

        [Header("Взрыв")]
        public float damage = 25f;
        public float explosionRadius = 4f;
        public float knockbackForce = 8f;
    }
}
