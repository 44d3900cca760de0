using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

namespace TheRebirthKnight.Host
{
    /// <summary>
    /// What a level scene holds. The environment (ground, walls, the A* graph) is one builder, the gameplay objects
    /// another, made of parts, each in its own file. The map (y up, the player starts at the south looking north, +z):
    ///   ground x -50..50, z -50..90, top at y 0 (Ground layer); walls around it (Default layer)
    ///   player start (0, 0, -40); still targets / placed enemies z -20..0
    ///   chest and merchant x 15..25, z -40..-25; traps x -40..-20, z -40..0
    ///   arena centre (0, 0, 45) (ArenaTrigger at z 22, gates, waves); level exit / teleport at (0, 0, 80)
    /// </summary>
    public sealed class Level
    {
        public string Name;
        public GameObject Player;
        /// <summary>The HUD's canvas; UI of other parts goes under it.</summary>
        public Transform Canvas;
        /// <summary>Whatever one part makes that another part needs (prefabs, managers), by name.</summary>
        public readonly Dictionary<string, object> Shared = new Dictionary<string, object>();
    }

    public static partial class Scenes
    {
        public static readonly Vector3 PlayerStart = new Vector3(0f, 0f, -40f);

        static GameObject Block(string name, Vector3 center, Vector3 size, int layer, Transform parent = null)
        {
            GameObject go = Kit.Obj(name, parent, center);
            go.layer = layer;
            go.AddComponent<BoxCollider>().size = size;
            return go;
        }

        /// <summary>The A* object under <paramref name="env"/> with a walkable node graph, one node every 2 m.</summary>
        static void Graph(Transform env, float x0, float x1, float z0, float z1)
        {
            var graph = new PointGraph();
            for (float x = x0; x <= x1; x += 2f)
                for (float z = z0; z <= z1; z += 2f)
                    graph.AddNode(new Vector3(x, 0f, z));
            Kit.Add<AstarPath>("AstarPath", env).graphs = new NavGraph[] { graph };
        }

        /// <summary>The level's ground and walls, and the walkable node graph laid over the ground (one node every 2 m).</summary>
        static void BuildEnvironment()
        {
            Transform env = Kit.Obj("Environment").transform;
            Block("Ground", new Vector3(0f, -0.5f, 20f), new Vector3(100f, 1f, 140f), GroundLayer, env);
            Block("Wall_South", new Vector3(0f, 2.5f, -50.5f), new Vector3(102f, 6f, 1f), 0, env);
            Block("Wall_North", new Vector3(0f, 2.5f, 90.5f), new Vector3(102f, 6f, 1f), 0, env);
            Block("Wall_West", new Vector3(-50.5f, 2.5f, 20f), new Vector3(1f, 6f, 142f), 0, env);
            Block("Wall_East", new Vector3(50.5f, 2.5f, 20f), new Vector3(1f, 6f, 142f), 0, env);

            Graph(env, -48f, 48f, -48f, 88f);
        }

        /// <summary>The level's game objects, part by part (each part in its own file).</summary>
        static void BuildGameplay(string level)
        {
            var lv = new Level { Name = level };
            BuildPlayer(lv);
            BuildHud(lv);
            BuildEnemies(lv);
            BuildChestAndShop(lv);
            BuildLevelFlow(lv);
            BuildTraps(lv);
            BuildExtras(lv);
            BuildStartFade(lv);
        }
    }
}
