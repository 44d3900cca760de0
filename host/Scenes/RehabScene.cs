using UnityEngine;

namespace TheRebirthKnight.Host
{
    public static partial class Scenes
    {
        /// <summary>Rehab, loaded over the menu: the player rig and HUD, the controller that resets to the first hero, and the exit teleport a short walk north of the spawn.</summary>
        static void BuildRehab()
        {
            BuildEnvironment();
            var lv = new Level { Name = Rehab };
            BuildPlayer(lv);
            BuildHud(lv);
            var rehab = Kit.Add<RehabController>("RehabController");
            Kit.Set(rehab, "_player", lv.Player.GetComponent<PlayerController>());
            Kit.Set(rehab, "_playerSpawn", Kit.Obj("PlayerSpawn", null, new Vector3(0f, 0f, -30f)).transform);
            Kit.Trigger(Kit.Add<Teleport>("Teleport", null, new Vector3(0f, 1f, -25f)).gameObject, new Vector3(4f, 2f, 4f));
        }
    }
}
