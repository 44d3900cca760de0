/*
 * Holds one character's mutable stats for a run, copied from a CharacterStatsSO template, plus run
 * counters for coins, score and generation. The constructor copies each stat and fills health,
 * armor and stamina to their maxima. CreateHeir builds a fresh copy from the next template and
 * carries over only the score and a raised generation. Incoming damage is taken by armor first and
 * then by health, while healing and armor refills are capped at their maxima.
 */
namespace TheRebirthKnight
{
    using System.Collections.Generic;
    using UnityEngine;

    [System.Serializable]
    public class CharacterRuntimeData
    {
        public string characterName;
        public float maxHealth;
        public float currentHealth;
        public float damage;
        public float moveSpeed;
        public float shiftSpeed;
        public float jumpForce;
        public float armor;
        public float currentArmor;

        public int coins;
        public int score;

        public int generation;
        /// <summary>
        /// The template stays reachable so callers can read values that are not copied, such as the
        /// score needed to unlock an heir.
        /// </summary>
        public CharacterStatsSO Source { get; private set; }

        public float firerate;
        public int maxJumps;
        public float magazineMultiplier;
        public float reserveMultiplier;
        public bool isAutoFire;
        public int piercingCount;

        public float maxStamina;
        public float currentStamina;
        public float staminaCostPerJump;
        public float staminaRegenRate;

        public AudioClip[] audioTakeDamage;

        public bool IsAlive => currentHealth > 0;
        /// <summary>
        /// The constructor sets generation to 0, so only characters built through CreateHeir report
        /// true.
        /// </summary>
        public bool IsHeir => generation > 0;

        /// <summary>
        /// Keyed by string and cleared by PlayerManager when stacks are reset, so upgrade counts
        /// last only for the current life.
        /// </summary>
        public Dictionary<string, int> appliedUpgrades = new();
        public Dictionary<string, int> upgradeMaxStacks = new();

        public CharacterRuntimeData(CharacterStatsSO so)
        {
            Source = so;
            characterName = so.characterName;
            maxHealth = so.maxHealth;
            currentHealth = so.maxHealth;
            damage = so.damage;
            moveSpeed = so.moveSpeed;
            shiftSpeed = so.shiftSpeed;
            jumpForce = so.jumpForce;
            armor = so.armor;
            currentArmor = so.armor;
            coins = so.startCoins;
            score = 0;
            generation = 0;
            audioTakeDamage = so.audioTakeDamage;
            firerate = so.baseFireRate;
            maxJumps = so.maxJumps;
            magazineMultiplier = so.magazineMultiplier;
            reserveMultiplier = so.reserveMultiplier;
            isAutoFire = so.isAutoFire;
            piercingCount = so.piercingCount;
            maxStamina = so.maxStamina;
            currentStamina = so.maxStamina;
            staminaCostPerJump = so.staminaCostPerJump;
            staminaRegenRate = so.staminaRegenRate;
        }

        public static CharacterRuntimeData CreateHeir(
            CharacterRuntimeData ancestor,
            CharacterStatsSO heirSO)
        {
            // Every stat, including coins from startCoins, comes from the heir's template rather
            // than from the ancestor.
            var heir = new CharacterRuntimeData(heirSO);

            // Score carries over and generation climbs: an ancestor at generation 1 with score 500
            // gives an heir at generation 2 with score 500.
            heir.score = ancestor.score;
            heir.generation = ancestor.generation + 1;

            Debug.Log($"[CreateHeir] {heirSO.characterName} | " +
                      $"HP:{heir.maxHealth} DMG:{heir.damage} ARM:{heir.armor} " +
                      $"(gen:{heir.generation})");

            return heir;
        }

        public void TakeDamage(float raw)
        {
            // Zero or negative damage returns early, so this method can never raise health or
            // armor.
            if (raw <= 0f) return;

            float remaining = raw;

            // Armor soaks damage first. With 5 armor and 8 raw damage, armor drops to 0 and health
            // loses the remaining 3.
            if (currentArmor > 0f)
            {
                float absorbed = Mathf.Min(currentArmor, remaining);
                currentArmor -= absorbed;
                remaining -= absorbed;
            }

            // Health is floored at 0, so IsAlive turns false exactly when the leftover damage
            // reaches current health.
            if (remaining > 0f)
                currentHealth = Mathf.Max(0f, currentHealth - remaining);
        }

        /// <summary>
        /// Capped at maxHealth: at 90 of 100 health, healing 20 gives 100.
        /// </summary>
        public void Heal(float amount) =>
            currentHealth = Mathf.Min(maxHealth, currentHealth + amount);

        /// <summary>
        /// Capped at the template's armor value, which acts as the armor maximum.
        /// </summary>
        public void AddArmor(float amount) =>
            currentArmor = Mathf.Min(armor, currentArmor + amount);

        public void AddScore(int amount) => score += amount;
        public void AddCoins(int amount) => coins += amount;

        public bool SpendCoins(int amount)
        {
            // A failed spend leaves coins untouched, and spending the whole balance is allowed.
            if (coins < amount) return false;
            coins -= amount;
            return true;
        }
    }
}
