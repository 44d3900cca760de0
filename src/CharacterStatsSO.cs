/*
 * Starting values for one playable character: profile art and text, combat and movement stats,
 * stamina, fire settings, progression numbers and damage sounds. Its fields share names with the
 * CharacterRuntimeData stats that UpgradeSystem changes.
 */
using UnityEngine;

namespace TheRebirthKnight
{
    [CreateAssetMenu(fileName = "CharacterStatsSO", menuName = "TheRebirthKnight/CharacterStatsSO")]
    public class CharacterStatsSO : ScriptableObject
    {
        [Header("Информация")]
        public string characterName = "Рыцарь";
        [TextArea]
        public string description = "Базовый герой";
        public Sprite icon;
        public Sprite portrait;


        [Header("Статы")]
        public float maxHealth = 100f;
        public float damage = 25f;
        public float moveSpeed = 5f;
        public float shiftSpeed = 5f;
        public float jumpForce;
        public float armor = 25f;
        public int maxJumps = 2;
        public bool isAutoFire = false;
        public int piercingCount = 0;

        public float maxStamina = 100f;
        public float currentStamina = 100f;
        /// <summary>
        /// At the defaults, 100 stamina covers two full jump costs of 34, since a third jump would
        /// bring the total to 102.
        /// </summary>
        public float staminaCostPerJump = 34f;
        public float staminaRegenRate = 40f;

        [Header("Стрельба")]
        public float baseFireRate = 2f; // выстрелов в секунду (ротация)
        public float magazineMultiplier = 1f;
        public float reserveMultiplier = 1f;

        [Header("Прогрессия")]
        public int startCoins;
        public int scoreToUnlockHeir = 500;
        [Range(0f, 1f)]
        public float heirInheritFactor = 0.7f;

        [Header("Звуки")]
        public AudioClip[] audioTakeDamage;
    }
}
