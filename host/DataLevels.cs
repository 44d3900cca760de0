using UnityEngine;

namespace TheRebirthKnight.Host
{
    /// <summary>Level data: each level's LevelSO (short waves, music sets, no next scene: the exit teleport leads on).</summary>
    public static partial class Data
    {
        public static WaveEnemyGroup Group(string name, EnumSpawnType type, SpawnMode mode, int count, GameObject prefab)
            => new WaveEnemyGroup { nameEnemy = name, zoneType = type, spawnMode = mode, count = count, enemyPrefabs = new[] { prefab } };

        static WaveConfig Wave(string name, string description, bool chest, bool waitForPrevious, params WaveEnemyGroup[] groups)
            => new WaveConfig { waveName = name, waveDescription = description, spawnChestAfterWave = chest, waitForPreviousToDie = waitForPrevious,
                                enemyGroups = groups, startDelay = 0.5f, spawnInterval = 0.4f };

        /// <summary>
        /// Level <paramref name="n"/> (1..10): infantry at points; archers in the elevated zone with infantry at the
        /// points still free, starting while the first wave lives, then the chest; heavies in the ground zone, then the
        /// boss. Later levels bring more. Battle music (3 tracks) and cleared music (2) for the music source.
        /// </summary>
        public static LevelSO Level(int n, GameObject light, GameObject heavy, GameObject archer)
        {
            var so = ScriptableObject.CreateInstance<LevelSO>();
            so.name = $"LV_{n:00}_LevelSO";
            so.levelName = "Уровень " + n;
            so.battleMusic = Clips("Battle", 3, 120f);
            so.clearedMusic = Clips("Cleared", 2, 90f);
            int more = (n - 1) / 4;
            so.waves = new[]
            {
                Wave("Авангард", "Волна 1", false, true, Group("Пехота", EnumSpawnType.Ground, SpawnMode.Point, 2, light)),
                Wave("Стрелки", "Волна 2", true, false, Group("Лучники", EnumSpawnType.Elevated, SpawnMode.Zone, 1 + more, archer),
                    Group("Пехота", EnumSpawnType.Ground, SpawnMode.Point, 2, light)),
                Wave("Король скелетов", "Финал", false, true, Group("Тяжёлые", EnumSpawnType.Ground, SpawnMode.Zone, 1 + more, heavy)),
            };
            so.nextScene = "";
            return so;
        }
    }
}
