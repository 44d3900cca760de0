/*
 * Asset describing one chest type: its name, text and icon, its cost, how many cards each opening
 * generates, and the sounds for opening and closing.
 */
using UnityEngine;

namespace TheRebirthKnight
{
    [CreateAssetMenu(fileName = "NewChest", menuName = "TheRebirthKnight/Chest")]
    public class ChestSO : ScriptableObject
    {
        [Header("Описание")]
        public string chestName;
        [TextArea]
        public string description;

        public Sprite icon;

        public int cost;

        [Header("Генерация")]
        [Min(1)] public int cardsPerOpen = 3;

        [Header("Звуки")]
        public AudioClip openSound;
        public AudioClip closeSound;
    }
}
