/*
 * Holds one enemy's per-instance stats, copied from an EnemyStatsSO and starting at full health.
 * Damage goes straight to health with no armor and is floored at zero.
 */
namespace TheRebirthKnight
{
    using UnityEngine;

    [System.Serializable]
    public class EnemyRuntimeData
    {
        public float currentHealth;
        public float maxHealth;
        public float damage;
        public float moveSpeed;
        public int scoreReward;
        public int coinReward;

        public EnemyRuntimeData(EnemyStatsSO template)
        {
            currentHealth = template.maxHealth;
            maxHealth = template.maxHealth;
            damage = template.damage;
            moveSpeed = template.moveSpeed;
            scoreReward = template.scoreReward;
            coinReward = template.coinReward;
        }

        public bool IsAlive => currentHealth > 0f;

        public void TakeDamage(float amount)
        {
            // Floored at 0, so repeated hits on a dead enemy keep health at 0.
            currentHealth = Mathf.Max(0f, currentHealth - amount);
            Debug.Log($"Current Enemy = {currentHealth}");
        }

        public void AddMaxHealth(float amount)
        {
            // maxHealth never drops below 1 and current health is clamped down but never raised.
            // At 50/100 health, adding -80 gives 20/20, and adding +30 gives 50/130.
            maxHealth = Mathf.Max(1f, maxHealth + amount);
            currentHealth = Mathf.Clamp(currentHealth, 0f, maxHealth);
        }
    }
}
