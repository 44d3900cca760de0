/*
 * Builds the level HUD and the pause screen. It creates the HUD canvas and stores it as lv.Canvas,
 * where the chest, shop and wave parts find it. It then wires HUDManager's grouped fields by name
 * and lets Kit.AutoUI handle the rest. A separate GameManager gets the pause canvas, with three
 * buttons wired to its handlers.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TheRebirthKnight.Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// The HUD canvas with HUDManager (grouped panels made here, the other fields by Kit.AutoUI) and the GameManager
        /// with its pause canvas and Resume / Main menu / Quit buttons.
        /// </summary>
        static void BuildHud(Level lv)
        {
            Transform canvas = Kit.Canvas("HUDCanvas");
            // Must be set before anything reads lv.Canvas; BuildChestAndShop and BuildLevelFlow
            // take their canvas from here.
            lv.Canvas = canvas;
            var hud = canvas.gameObject.AddComponent<HUDManager>();

            Transform stamina = Kit.Panel("staminaGroup", canvas).transform;
            Kit.Set(hud, "_staminaGroup", stamina.GetComponent<CanvasGroup>());
            // Stamina's fill starts at 1, while the armor and heir progress fills start at 0.
            Kit.Set(hud, "_staminaFill", Kit.Image("staminaFill", stamina, true, 1f));
            GameObject armor = Kit.UI("armorPanel", canvas).gameObject;
            Kit.Set(hud, "_armorPanel", armor);
            Kit.Set(hud, "_armorText", Kit.Text("armorText", armor.transform));
            Kit.Set(hud, "_armorFill", Kit.Image("armorFill", armor.transform, true, 0f));
            GameObject heir = Kit.UI("heirStatusPanel", canvas).gameObject;
            Kit.Set(hud, "_heirStatusPanel", heir);
            Kit.Set(hud, "_heirStatusIcon", Kit.Image("heirStatusIcon", heir.transform));
            Kit.Set(hud, "_heirStatusText", Kit.Text("heirStatusText", heir.transform));
            Kit.Set(hud, "_heirProgressFill", Kit.Image("heirProgressFill", heir.transform, true, 0f));
            Kit.Set(hud, "_heirProgressText", Kit.Text("heirProgressText", heir.transform));
            GameObject screen = Kit.UI("heirScreen", canvas).gameObject;
            Kit.Set(hud, "_heirScreen", screen);
            Kit.Set(hud, "_heirScreenPortrait", Kit.Image("heirScreenPortrait", screen.transform));
            // Sets _heirScreenName, _heirScreenGeneration, _heirScreenDesc and _heirScreenStats to
            // texts with the matching object names.
            foreach (string t in new[] { "Name", "Generation", "Desc", "Stats" })
                Kit.Set(hud, "_heirScreen" + t, Kit.Text("heirScreen" + t, screen.transform));
            // A filled image so that `screen` shows it while it is visible.
            Kit.Set(hud, "_hitMarker", Kit.Image("hitMarker", canvas, true, 1f));
            Kit.Set(hud, "_reloadingIcon", Kit.Image("reloadingIcon", canvas, true, 1f).gameObject);
            using (Engine.Assets())
            {
                // With a null parent inside the assets scope, the item card is a template holding
                // an Image and a name text.
                RectTransform card = Kit.UI("ItemCard", null);
                card.gameObject.AddComponent<Image>();
                Kit.Text("ItemCard_Name", card);
                Kit.Set(hud, "_cardPrefab", card.gameObject);
            }
            // AutoUI runs after all the explicit sets, over the same HUD canvas.
            Kit.AutoUI(hud, canvas);

            var gm = Kit.Add<GameManager>("GameManager");
            Transform pause = Kit.Canvas("PauseCanvas");
            Kit.Text("Pause_Title", pause, "Пауза");
            // Each button calls its GameManager handler, and the manager then receives the pause
            // canvas's Canvas component.
            Kit.Button("Resume_Button", pause, "Продолжить").onClick.AddListener(gm.OnResumeButton);
            Kit.Button("MainMenu_Button", pause, "Главное меню").onClick.AddListener(gm.OnMainMenuButton);
            Kit.Button("Quit_Button", pause, "Выход").onClick.AddListener(gm.OnQuitButton);
            Kit.Set(gm, "_canvasPause", pause.GetComponent<Canvas>());
        }
    }
}
