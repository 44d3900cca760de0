/*
 * Settings for one trap type: name and text, damage, knockback, cooldown, activation delay, a
 * particle effect, activation, hit and swing sounds, and whether it animates.
 */
using UnityEngine;

namespace TheRebirthKnight
{
    [CreateAssetMenu(fileName = "TrapStats", menuName = "TheRebirthKnight/TrapStatsSO")]
    public class TrapStatsSO : ScriptableObject
    {
        [Header("Информация")]
        public string trapName = "Упс";
        public string description = "Разрубает тебя на 25 кусков"; 
        [Header("Параметры ловушек")]
        [Range(1f, 100f)] public float damage = 25f;
        [Header("Эффекты")]
        public float knockbackForce;

        [Range(0.5f, 10f)] public float cooldown = 3f;    // время перезарядки
        [Range(0f, 5f)]   public float activationDelay = 0.5f;  // задержка перед активацией

        public ParticleSystem effectPrefab;

        [Header("Аудио")]
        public AudioClip activationSound;
        public AudioClip hitSound;        // звук попадания
        public AudioClip swingSound;
        public bool hasAnimation = true;    // есть ли анимация
    }
}
