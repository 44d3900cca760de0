/*
 * Lets a caller hand a spawned minion GameObject to a boss spawner.
 */
using UnityEngine;

namespace TheRebirthKnight
{
    public interface IBossSpawner
    {
        void RegisterMinionSpawn(GameObject minion);
    }
}
