/*
 * Builds the main menu's canvas: title, four buttons, a hidden new-game prompt, a hidden settings
 * panel and menu music. Play only shows the prompt. Settings opens the panel through the
 * controller that BuildSettingsPanel returns. Each controller field is handed to Kit.Set by its
 * name as a string.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TheRebirthKnight.Host
{
    public static partial class Scenes
    {
        /// <summary>The main menu: play (the new-game prompt), settings panel, exit.</summary>
        static void BuildMenu()
        {
            Transform canvas = Kit.Canvas("MainMenuCanvas");
            Kit.Text("Title", canvas, "The Rebirth Knight");
            Button play = Kit.Button("Play_Button", canvas, "Играть");
            Button settings = Kit.Button("Settings_Button", canvas, "Настройки");
            // Rehab starts the game at once through GameBootstrap.Instance; with no instance, the
            // ?. makes the click do nothing.
            Kit.Button("Rehab_Button", canvas, "Реабилитация").onClick.AddListener(() => GameBootstrap.Instance?.StartGame());
            Kit.Button("Exit_Button", canvas, "Выход");

            // The prompt is made inactive; Play shows it, and the TutorialPromptController added
            // to it gets its yes and no buttons.
            CanvasGroup prompt = Kit.Panel("NewGamePrompt", canvas, active: false);
            Kit.Text("Prompt_Text", prompt.transform, "Пройти обучение?");
            var promptController = prompt.gameObject.AddComponent<TutorialPromptController>();
            Kit.Set(promptController, "_yesButton", Kit.Button("Yes_Button", prompt.transform, "Да"));
            Kit.Set(promptController, "_noButton", Kit.Button("No_Button", prompt.transform, "Нет"));
            play.onClick.AddListener(() => prompt.gameObject.SetActive(true));

            var panel = BuildSettingsPanel(canvas);
            settings.onClick.AddListener(panel.Open);
            BuildMenuMusic();
        }

        static SettingsPanelController BuildSettingsPanel(Transform canvas)
        {
            CanvasGroup root = Kit.Panel("SettingsPanel", canvas, active: false);
            Transform p = root.transform;
            var c = root.gameObject.AddComponent<SettingsPanelController>();
            // The controller's type lets Kit.Nested make entries of the types nested in it,
            // TabEntry and SliderEntry.
            var type = typeof(SettingsPanelController);

            string[] tabs = { "Audio", "Mouse", "Graphics" };
            var tabEntries = new object[tabs.Length];
            var panels = new Transform[tabs.Length];
            // Index i ties together a tab's name, panel and entry: 0 is Audio, 1 Mouse, 2
            // Graphics, and the sliders and buttons below rely on this.
            for (int i = 0; i < tabs.Length; i++)
            {
                panels[i] = Kit.UI(tabs[i] + "_Panel", p);
                tabEntries[i] = Kit.Nested(type, "TabEntry", "button", Kit.Button(tabs[i] + "_Tab", p, tabs[i]), "panel", panels[i].gameObject);
            }
            // The array's element type is taken from the first entry's runtime type, so the tabs
            // list must not be empty.
            Kit.Set(c, "_tabs", Kit.ArrayOf(tabEntries[0].GetType(), tabEntries));

            // Each slider gets a value label under the same tab panel, and the two are paired in
            // one SliderEntry.
            object Entry(string name, Transform parent, float min, float max, float value) => Kit.Nested(type, "SliderEntry",
                "slider", Kit.Slider(name + "_Slider", parent, min, max, value), "label", Kit.Text(name + "_Value", parent));
            Kit.Set(c, "_master", Entry("Master", panels[0], 0f, 1f, 1f));
            Kit.Set(c, "_music", Entry("Music", panels[0], 0f, 1f, 1f));
            Kit.Set(c, "_sfx", Entry("SFX", panels[0], 0f, 1f, 1f));
            // Sensitivity runs from 1 to 100 and starts at 50; the three volumes run from 0 to 1
            // and start at full.
            Kit.Set(c, "_sensX", Entry("SensX", panels[1], 1f, 100f, 50f));
            Kit.Set(c, "_sensY", Entry("SensY", panels[1], 1f, 100f, 50f));

            // Resolution and frame rate each have a left button, a right button and a label; the
            // VSync toggle starts on.
            Kit.Set(c, "_leftButton", Kit.Button("Resolution_Left", panels[2], "<"));
            Kit.Set(c, "_rightButton", Kit.Button("Resolution_Right", panels[2], ">"));
            Kit.Set(c, "_resolutionLabel", Kit.Text("Resolution_Label", panels[2]));
            Kit.Set(c, "_fpsLeftButton", Kit.Button("Fps_Left", panels[2], "<"));
            Kit.Set(c, "_fpsRightButton", Kit.Button("Fps_Right", panels[2], ">"));
            Kit.Set(c, "_fpsLabel", Kit.Text("Fps_Label", panels[2]));
            Kit.Set(c, "_vsyncToggle", Kit.Toggle("VSync_Toggle", panels[2], true));

            // Close_Button calls the controller's Close, and Settings_Button calls the returned
            // controller's Open.
            Kit.Button("Close_Button", p, "Закрыть").onClick.AddListener(c.Close);
            return c;
        }

        /// <summary>The main menu's music: a shuffled playlist with crossfades.</summary>
        static void BuildMenuMusic()
        {
            var playlist = Kit.Add<MusicPlaylistPlayer>("MenuMusic");
            Kit.Set(playlist, "_clips", Data.MenuPlaylist());
            Kit.Set(playlist, "_targetVolume", 0.7f);
        }
    }
}
