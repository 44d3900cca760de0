/*
 * Pressing R resets the player's state through PlayerManager and returns to the menu through
 * GameBootstrap; either step is skipped when its instance is missing.
 */
using UnityEngine;

namespace TheRebirthKnight
{
    public class LevelReloader : MonoBehaviour
    {
        [SerializeField] private string _menuSceneName = "LV_Menu";

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.R))
                ReloadLevel();
        }

        private void ReloadLevel()
        {
            if (PlayerManager.Instance != null)
                PlayerManager.Instance.ResetState();

            Debug.Log("[LevelReloader] Статистика сброшена → загрузка меню");

            GameBootstrap.Instance?.LoadMenu();
        }
    }
}
