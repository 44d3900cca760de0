/*
 * Configuration for a wandering merchant: text lines and sound clips for idle, danger, greeting
 * and closed-shop moments, icons for the open and closed shop, movement speeds and detection
 * distances, and min/max pairs that bound waypoint waits and line cooldowns.
 */
using UnityEngine;

namespace TheRebirthKnight
{
    [CreateAssetMenu(fileName = "MerchantData", menuName = "TheRebirthKnight/Merchant Data")]
    public class MerchantDataSO : ScriptableObject
    {
        [Header("Реплики — спокойствие")]
        [TextArea]
        public string[] IdleLines;

        [Header("Реплики — враги рядом")]
        [TextArea]
        public string[] DangerLines;

        [Header("Реплики — игрок подходит")]
        [TextArea]
        public string[] GreetLines;

        [Header("Реплики — магазин закрыт (враги)")]
        [TextArea]
        public string[] ShopClosedLines;

        [Header("Аудио")]
        public AudioClip[] IdleSounds;
        public AudioClip[] DangerSounds;
        public AudioClip[] GreetSounds;

        [Header("Иконка над головой")]
        public Sprite ShopOpenIcon;
        public Sprite ShopClosedIcon;

        [Header("Характеристики")]
        public float WanderRadius        = 20f;
        public float WanderSpeed = 2.5f;
        public float FleeSpeed = 5f;
        public float EnemyDetectRadius = 10f;
        public float SafeRadius = 15f;
        public float WaypointWaitMin = 2f;
        public float WaypointWaitMax = 5f;
        public float ShopInteractRadius = 3f;

        [Header("Реплики")]
        public float ReplicaCooldownMin = 3f;
        public float ReplicaCooldownMax = 8f;
    }
}
