/*
 * Wires two buttons to the tutorial choice through GameBootstrap.Instance: Yes starts the tutorial
 * and No skips it. A click does nothing when no bootstrap instance exists.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TheRebirthKnight
{
    public class TutorialPromptController : MonoBehaviour
    {
        [SerializeField] private Button _yesButton;
        [SerializeField] private Button _noButton;
        
        private void Awake()
        {
            _yesButton.onClick.AddListener(OnYes);
            _noButton.onClick.AddListener(OnNo);
        }
        
        private void OnYes()
        {
            GameBootstrap.Instance?.StartTutorial();
        }
        
        private void OnNo()
        {
            GameBootstrap.Instance?.SkipTutorial();
        }
    }
}
