/*
 * Settings for one enemy type: display name, health, damage, attack range and cooldown, move
 * speed, the score and coins given on a kill, a death effect, and clip arrays for death, hit,
 * damage and footstep sounds.
 */
using UnityEngine;

namespace TheRebirthKnight
{
    [CreateAssetMenu(fileName = "EnemyStatsSO", menuName = "TheRebirthKnight/EnemyStatsSO")]
    public class EnemyStatsSO : ScriptableObject
    {
        public string enemyName = "Скелет";

        public float maxHealth = 50f;
        public float damage = 15f;
        public float attackRange = 1.5f;
        public float moveSpeed = 3f;
        public float attackCooldown = 2f;
        public int scoreReward = 100;
        public int coinReward = 5;

        [Header("Визуал")]
        public GameObject deathVFX;

        [Header("Звуки")]
        public AudioClip[] deathSounds;
        public AudioClip[] hitSounds;
        public AudioClip[] damageSounds;
        public AudioClip[] footsteps;
    }
}
