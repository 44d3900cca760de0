using Lean.Pool;
using UnityEngine;

namespace TheRebirthKnight.Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// The tutorial, a corridor (x -8..8) walked north from the start (0, 0, -40): Movement zone z -36, Jump zone
        /// z -30 (2.3..12.3 m up, reached only by a jump), fence 1 at z -24 (its Fences zone z -26), checkpoint 1 at z -22,
        /// a pit z -20..-17 (fall zone under it → checkpoint 1), KillEnemy zone z -10, the skeleton at z -2, fence 2 at
        /// z 6 (its zone z 4), Trap zone and trap objects z 10..12, the trap zone z 14 (spawn z 20), Chest zone z 24,
        /// the chest z 28, Teleport zone z 38.
        /// </summary>
        static void BuildTutorial()
        {
            Transform env = Kit.Obj("Environment").transform;
            Block("Ground_Start", new Vector3(0f, -0.5f, -32.5f), new Vector3(16f, 1f, 25f), GroundLayer, env);
            Block("Ground_Main", new Vector3(0f, -0.5f, 14f), new Vector3(16f, 1f, 62f), GroundLayer, env);
            Block("Wall_West", new Vector3(-8.5f, 2.5f, 0f), new Vector3(1f, 6f, 92f), 0, env);
            Block("Wall_East", new Vector3(8.5f, 2.5f, 0f), new Vector3(1f, 6f, 92f), 0, env);
            Block("Wall_South", new Vector3(0f, 2.5f, -45.5f), new Vector3(18f, 6f, 1f), 0, env);
            Block("Wall_North", new Vector3(0f, 2.5f, 45.5f), new Vector3(18f, 6f, 1f), 0, env);
            Graph(env, -6f, 6f, -16f, 44f);

            var lv = new Level { Name = Tutorial };
            BuildPlayer(lv);
            BuildPlayerAudio(lv);
            BuildHud(lv);

            var tm = Kit.Add<TutorialManager>("TutorialManager");
            string[] hints =
            {
                "Movement", "WASD — идти, Shift — бежать", "Jump", "Пробел — прыжок", "KillEnemy", "Убей скелета: ЛКМ — выстрел, R — перезарядка",
                "Troll", "Сначала убей скелета, трус!", "Heir", "Ты пал — в бой вступает наследник", "Chest", "Открой сундук: E",
                "Complete", "Обучение пройдено! Иди в портал",
            };
            for (int i = 0; i < hints.Length; i += 2)
            {
                CanvasGroup g = Kit.Panel("Hint_" + hints[i], lv.Canvas);
                Kit.Text("Hint_" + hints[i] + "_Text", g.transform, hints[i + 1]);
                Kit.Set(tm, "_hint" + hints[i], g.gameObject.AddComponent<TutorialHint>());
            }

            // The skeleton (the levels' light skeleton with the tutorial's stats), its souls and loot.
            using (Engine.Assets())
            {
                Loot(lv);
                lv.Shared["SkeletonLightPrefab"] = EnemyPrefab<SkeletonLight>(lv, "SkeletonLight", Data.TutorialSkeletonStats(),
                    new[] { "Idle", "Spawn", "Walk", "Jump", "Land", "Run", "Attack", "Kick", "Slash", "Block" }).gameObject;
            }
            Kit.Set(tm, "_tutorialEnemy", Place(lv, null, "SkeletonLight", "Tutorial", new Vector3(0f, 0f, -2f)));

            Transform level = Kit.Obj("TutorialLevel").transform;
            GameObject disarmed = Kit.Obj("Trap_Disarmed", level, new Vector3(0f, 0f, 12f));
            var armed = Spikes("Trap_Armed", level, new Vector3(0f, 0f, 12f), 2f);
            armed.gameObject.SetActive(false);
            Kit.Set(tm, "_trap", new[] { disarmed, armed.gameObject });

            GameObject Fence(int n, float z) => Block("Fence_" + n, new Vector3(0f, 2f, z), new Vector3(16f, 4f, 0.5f), 0, level);
            Kit.Set(tm, "_fence", new[] { Fence(1, -24f), Fence(2, 6f) });
            Kit.Set(tm, "_audioFences", Kit.Clip("FencesDown", 0.5f));
            Kit.Set(tm, "_checkpoints", new[] { Kit.Obj("Checkpoint_0", level, PlayerStart).transform, Kit.Obj("Checkpoint_1", level, new Vector3(0f, 0f, -22f)).transform });
            Kit.Set(tm, "_nextSceneName", Levels[0]);

            // The fade camera: switched on by the Teleport zone, its screen black.
            GameObject fade = Kit.Add<Camera>("FadeCamera").gameObject;
            Kit.Image("TutorialFade", Kit.Canvas("FadeCanvas", fade.transform), true, 1f).color = Color.black;
            fade.SetActive(false);
            Kit.Set(tm, "_fadeCamera", fade);

            GameObject Zone(string name, float z, float y = 0f, float depth = 2f, float height = 3f)
            {
                GameObject go = Kit.Obj(name, level, new Vector3(0f, y, z));
                Kit.Trigger(go, new Vector3(16f, height, depth), new Vector3(0f, height / 2f, 0f));
                return go;
            }
            void Typed(TutorialZoneType type, float z, float y = 0f, string suffix = "")
                => Kit.Set(Zone("Zone_" + type + suffix, z, y, 2f, y > 0f ? 10f : 3f).AddComponent<TutorialZone>(), "_zoneType", type);
            Typed(TutorialZoneType.Movement, -36f);
            Typed(TutorialZoneType.Jump, -30f, 2.3f);
            Typed(TutorialZoneType.Fences, -26f, 0f, "_1");
            Typed(TutorialZoneType.KillEnemy, -10f);
            Typed(TutorialZoneType.Fences, 4f, 0f, "_2");
            Typed(TutorialZoneType.Trap, 10f);
            Typed(TutorialZoneType.Chest, 24f);
            Typed(TutorialZoneType.Teleport, 38f);
            Kit.Set(Zone("FallZone", -18.5f, -8f, 5f).AddComponent<TutorialFallZone>(), "_checkpointIndex", 1);
            Kit.Set(Zone("TrapZone", 14f).AddComponent<TutorialTrapZone>(), "_spawnPoint", Kit.Obj("TrapSpawn", level, new Vector3(0f, 0f, 20f)).transform);

            // The levels' chest, free here, with its card panel.
            GameObject chest;
            CardView card;
            using (Engine.Assets())
            {
                chest = ChestPrefab(0);
                card = CardPrefab("Chest", CardField.Chest, "Выбрать");
            }
            LeanPool.Spawn(chest, new Vector3(0f, 0f, 28f), Quaternion.identity);
            ChestUI(lv.Canvas, card);
        }
    }
}
