/*
 * Data for one level, nested three deep. The level holds music lists, completion rules and an
 * ordered array of WaveConfig. Each wave holds timing, chest options and WaveEnemyGroup entries.
 * Each group names a spawn zone type, a spawn mode, the candidate prefabs and how many enemies to
 * spawn.
 */
using System;
using UnityEngine;

namespace TheRebirthKnight
{
    [CreateAssetMenu(fileName = "LevelSO", menuName = "TheRebirthKnight/LevelSO")]
    public class LevelSO : ScriptableObject
    {
        [Header("Информация")]
        public string levelName = "Уровень 1";

        [Header("Музыка")]
        [Tooltip("Играет во время боя этой волны")]
        public AudioClip[] battleMusic;
        [Tooltip("Играет после гибели всех врагов (до сундука / следующей волны)")]
        public AudioClip[] clearedMusic;

        [Header("Волны врагов")]
        public WaveConfig[] waves;

        public int scoreToComplete;
        public string nextScene = "Level_02";
        [Header("Условие завершения")]
        public bool completeOnAllEnemiesDead = true;
    }

    [Serializable]
    public class WaveConfig
    {
        [Header("Название волны")]
        public string waveName;
        public string waveDescription;
        [Header("Сундук после волны")]
        public bool spawnChestAfterWave; // сундук выпадает только после этой волны
        [Tooltip("Оставь null чтобы использовать дефолтный из LevelManager")]
        public GameObject chestPrefabOverride; // null = использовать дефолтный из LevelManager

        [Tooltip("Набор пачек врагов в волне")]
        public WaveEnemyGroup[] enemyGroups;

        [Tooltip("Задержка перед стартом волны, сек.")]
        public float startDelay = 1f;
        [Tooltip("Задержка между спавнами в этой волне, сек.")]
        public float spawnInterval = 0.5f;
        [Tooltip("Эта волна начинаетcя только после смерти предыдущей")]
        public bool waitForPreviousToDie = true;
    }

    [Serializable]
    public class WaveEnemyGroup
    {
        public string nameEnemy;
        public EnumSpawnType zoneType;
        public SpawnMode spawnMode;
        [Tooltip("Список префабов, допустимых для этой зоны (рандом из списка)")]
        public GameObject[] enemyPrefabs;
        [Tooltip("Сколько врагов заспавнить в этой группе")]
        public int count = 3;
    }
}
