using Unity.Cinemachine;
using UnityEngine;

namespace TheRebirthKnight.Host
{
    public static partial class Scenes
    {
        public const float EyeHeight = 1.6f;

        /// <summary>
        /// The player at PlayerStart facing +z: body (capsule, Rigidbody, PlayerController) on the Player layer, feet 5 cm
        /// above the capsule's bottom for the ground ray, and at eye height the view: the Main Camera with the
        /// Cinemachine camera beside it and the crossbow under it, its muzzle on the view's axis.
        /// </summary>
        static void BuildPlayer(Level lv)
        {
            GameObject player = Kit.Obj("Player", null, PlayerStart);
            player.tag = "Player";
            player.layer = PlayerLayer;
            var body = player.AddComponent<CapsuleCollider>();
            body.center = new Vector3(0f, 1f, 0f);
            body.radius = 0.4f;
            body.height = 2f;
            Transform feet = Kit.Obj("PlayerFeet", player.transform, new Vector3(0f, 0.05f, 0f)).transform;
            Transform head = Kit.Obj("Head", player.transform, new Vector3(0f, EyeHeight, 0f)).transform;

            Camera cam = Kit.Add<Camera>("Main Camera", head);
            cam.gameObject.tag = "MainCamera";
            var vcam = Kit.Add<CinemachineCamera>("PlayerCamera", head);
            vcam.gameObject.AddComponent<CinemachineBasicMultiChannelPerlin>();
            var axes = vcam.gameObject.AddComponent<CinemachineInputAxisController>();
            foreach (string axis in new[] { "Look X (Pan)", "Look Y (Tilt)" })
                axes.Controllers.Add(new CinemachineInputAxisController.Controller { Name = axis, Input = new CinemachineInputAxisController.Reader() });

            GameObject bow = Kit.Obj("Crossbow", cam.transform, new Vector3(0f, -0.15f, 0.3f));
            var crossbow = bow.AddComponent<Crossbow>();
            var anim = Kit.Animator(bow, ("Base", 1f), ("Shoot", 0.3f), ("IsReloading", 2f));
            Kit.Set(crossbow, "_weaponData", Data.Crossbow());
            Kit.Set(crossbow, "_muzzlePoint", Kit.Obj("Muzzle", bow.transform, new Vector3(0f, 0.15f, 0.4f)).transform);
            Kit.Set(crossbow, "_animator", anim);

            var pc = player.AddComponent<PlayerController>();
            Kit.Set(pc, "_weapon", crossbow);
            Kit.Set(pc, "_mainCamera", vcam);
            Kit.Set(pc, "_playerTransform", feet);
            Kit.Set(pc, "_groundMask", Mask(GroundLayer));

            lv.Player = player;
        }
    }
}
