/*
 * Implements a chest the player can pay to open. It then plays its open animation, offers upgrade
 * cards through ChestUIController, waits for a card choice via EventChest, and finally plays its
 * close animation and returns itself to the LeanPool. Trigger enter and exit record the nearby
 * player's character data and toggle the hint. TryInteract checks the state, spends coins and then
 * calls Open. A static flag shared by every chest keeps a second chest from opening while one
 * sequence is running, and Cleanup on disable releases the flag if the pooled chest was
 * mid-sequence.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Lean.Pool;

namespace TheRebirthKnight
{
    public class ChestInteractable : MonoBehaviour, IInteractable
    {
        /// <summary>
        /// Raised once per opening, right after a card is chosen and before the close animation
        /// starts.
        /// </summary>
        public event Action OnSequenceCompleted;
        
        [Header("Сундук")]
        [SerializeField] private int _cost;
        [SerializeField] private float _highlightFadeTime = 0.5f;
        [SerializeField] private AudioClip _openSound;
        [SerializeField] private AudioClip _closeSound;
        [SerializeField] private CardPoolSO _cardPool;
        
        [Header("Анимация")]
        [SerializeField] private Animator _animator;
        
        [Header("Визуал")]
        [SerializeField] private GameObject _interactHint;
        
        [Header("FX")]
        [SerializeField] private GameObject _highlightPrefab;
        [SerializeField] private Transform _highlightAnchor;
        
        /// <summary>
        /// These hashes serve both Animator.Play and the shortNameHash checks, so the animator
        /// states must be named exactly Open, Close and Idle.
        /// </summary>
        private static readonly int OpenHash = Animator.StringToHash("Open");
        private static readonly int CloseHash = Animator.StringToHash("Close");
        private static readonly int IdleHash = Animator.StringToHash("Idle");
        
        /// <summary>
        /// The flag is static, so it is shared by all chests. Open sets it, and OnCardSelected or
        /// Cleanup of the opened chest clears it.
        /// </summary>
        private static bool _isAnyChestOpening = false;
        
        private GameObject _highlightInstance;
        /// <summary>
        /// The data stays null until a player enters the trigger, and CanInteract refuses while it
        /// is null. After opening, it is kept past trigger exit because ShowCardSelection still
        /// needs it.
        /// </summary>
        private CharacterRuntimeData _characterData;
        private bool _isOpened;

        #region UNITY METHODS

        private void Awake()
        {
            if (_animator == null)
            {
                _animator = GetComponent<Animator>();
            }
        }
        
        private void OnEnable()
        {
            // A chest reused from the pool returns closed, with no player data and in the Idle
            // state, and its highlight is spawned again.
            ResetState();
            SpawnHighlight();
        }

        private void OnDisable()
        {
            Cleanup();
        }
        
        #endregion

        #region COLLIDERS

        private void OnTriggerEnter(Collider other)
        {
            if (!other.TryGetComponent<PlayerController>(out var player))
            {
                return;
            }

            // The data is captured before the hint is shown; an already opened chest shows no
            // hint.
            _characterData = player.GetCharacterData();
            player.SetNearbyInteractable(this);
            ShowInteractHint(!_isOpened);
        }

        private void OnTriggerExit(Collider other)
        {
            if (!other.TryGetComponent<PlayerController>(out var player))
            {
                return;
            }

            player.SetNearbyInteractable(null);

            // Once opened, the data is kept even if the player walks away, because the card offer
            // still needs it.
            if (!_isOpened)
            {
                _characterData = null;
            }

            ShowInteractHint(false);
        }

        #endregion
        
        #region PUBLIC METHODS 
        
        public void TryInteract()
        {
            if (!CanInteract())
            {
                return;
            }
            
            // Coins are spent only after CanInteract passes, which refuses while another chest is
            // opening, so Open never returns after payment. A failed spend leaves the chest closed.
            if (!PlayerManager.Instance.SpendCoins(_cost))
            {
                return;
            }
        
            Open();
        }
        
        #endregion

        #region PRIVATE METHODS


        private void Open()
        {
            if (_isAnyChestOpening)
            {
                return;
            }
            
            _isAnyChestOpening = true;
            _isOpened = true;
            ShowInteractHint(false);

            EventChest.RaiseChestOpened();
            EventChest.RaisePlaySFX(_openSound);
            StartCoroutine(HideHighlightWithDelay());
            
            // The subscription is made before the cards appear, so the choice cannot be missed. It
            // is removed in OnCardSelected, or in Cleanup if the chest is disabled first.
            EventChest.OnCardChosen += OnCardSelected;
            
            PlayAnimation(OpenHash);
            StartCoroutine(WaitAnimThenShowCards());
        }
        

        private IEnumerator WaitAnimThenShowCards()
        {
            // Waiting one frame lets the Play call from Open take effect before the animator state
            // is queried.
            yield return null;
            
            float timeout = 2f;
            float elapsed = 0;
            
            // The first loop waits until the Open state is current or is the target of a
            // transition. It gives up after 2 seconds of accumulated Time.deltaTime.
            while (elapsed < timeout)
            {
                var state = _animator.GetCurrentAnimatorStateInfo(0);
                bool isInState = state.shortNameHash == OpenHash;
                bool isTransitioning = _animator.IsInTransition(0) &&_animator.GetNextAnimatorStateInfo(0).shortNameHash == OpenHash;
                
                if (isInState || isTransitioning)
                {
                    break;
                }
                
                elapsed += Time.deltaTime;
                yield return null;
            }
            
            // Elapsed reaches the timeout only when the loop ran out, because a break leaves it
            // below 2.
            if (elapsed >= timeout)
            {
                Debug.LogWarning("[Chest] Таймаут ожидания стейта Open — пропускаем, показываем карточки");
            }
            
            elapsed = 0;
            
            // The second loop waits, with its own 2 second limit, until no transition is active
            // and Open has played at least 95 percent of its length.
            while (elapsed < timeout)
            {
                if (!_animator.IsInTransition(0))
                {
                    var state = _animator.GetCurrentAnimatorStateInfo(0);
                    
                    if (state.shortNameHash == OpenHash && state.normalizedTime >= 0.95f)
                    {
                        break;
                    }
                }
                
                elapsed += Time.deltaTime;
                yield return null;
            }
            
            if (elapsed >= timeout)
            {
                Debug.LogWarning("[Chest] Таймаут ожидания конца Open — показываем карточки");
            }
            
            ShowCardSelection();
        }
        
        private void OnCardSelected(CardUpgradeSO card)
        {
            // The shared flag is cleared and the handler unsubscribed before the close starts, so
            // another chest may open during this chest's close animation.
            _isAnyChestOpening = false;
            EventChest.OnCardChosen -= OnCardSelected;
            OnSequenceCompleted?.Invoke();
            StartCoroutine(CloseChest());
        }
        
        private IEnumerator CloseChest()
        {
            // The wait uses WaitForSecondsRealtime, so the 0.3 second pause still passes when
            // Time.timeScale is zero.
            yield return new WaitForSecondsRealtime(0.3f);

            EventChest.RaisePlaySFX(_closeSound);
            PlayAnimation(CloseHash);
            
            // UI focus is released as soon as the close begins, without waiting for the animation
            // to finish.
            UIFocusService.Release("chest");

            // Ждём полного конца анимации закрытия
            yield return new WaitUntil(() =>
            {
                var state = _animator.GetCurrentAnimatorStateInfo(0);
                // A normalizedTime of 1 means the Close state has played through once in full.
                return state.shortNameHash == CloseHash && state.normalizedTime >= 1f;
            });
            
            // Despawning deactivates the chest, which runs OnDisable and Cleanup; its flag check
            // sees _isOpened still true.
            LeanPool.Despawn(gameObject);
        }


        private void ShowCardSelection()
        {
            // The generated offer goes to the UI together with the pool and the captured character
            // data, and UI focus is requested only after the cards are shown.
            List<CardUpgradeSO> upgrades = ChestSystem.GenerateOffer(_cardPool);
            ChestUIController.Instance.ShowCards(upgrades, _characterData, _cardPool);
            UIFocusService.Request(new UIFocusService.FocusRequest("chest", true));
        }

        private bool CanInteract()
        {
            // All four conditions must hold: no chest opening anywhere, this chest not yet opened,
            // a card pool assigned, and a player in range.
            return !_isAnyChestOpening && !_isOpened && _cardPool != null && _characterData != null;
        }

        private void ResetState()
        {
            _isOpened = false;
            _characterData = null;
            ShowInteractHint(false);
            PlayAnimation(IdleHash);
        }

        /// <summary>
        /// Also runs from OnDisable, so a chest pooled mid-sequence releases the shared flag and
        /// its card subscription. An idle chest leaves the flag to the chest that holds it.
        /// </summary>
        private void Cleanup()
        {
            if (_isOpened) _isAnyChestOpening = false;
            EventChest.OnCardChosen -= OnCardSelected;
            DestroyHighlight();
        }

        private void ShowInteractHint(bool show)
        {
            if (_interactHint != null)
            {
                _interactHint.SetActive(show);
            }
        }
        
        private void PlayAnimation(int animationHash)
        {
            // Play restarts the given state from normalized time 0 on layer 0. The
            // null-conditional skips the call when no animator is set.
            _animator?.Play(animationHash, 0, 0f);
        }
        
        private void SpawnHighlight()
        {
            // Does nothing when no prefab is set or when a highlight already exists, so repeated
            // OnEnable calls do not stack highlights.
            if (_highlightPrefab == null || _highlightInstance != null)
            {
                return;
            }

            Transform parent = _highlightAnchor != null ? _highlightAnchor : transform;
            _highlightInstance = Instantiate(_highlightPrefab, parent);
            _highlightInstance.transform.localPosition = Vector3.zero;
        }

        private IEnumerator HideHighlightWithDelay()
        {
            // Uses real time, like CloseChest, so the highlight disappears after
            // _highlightFadeTime seconds even at zero time scale.
            yield return new WaitForSecondsRealtime(_highlightFadeTime);
            DestroyHighlight();
        }

        private void DestroyHighlight()
        {
            if (_highlightInstance == null)
            {
                return;
            }

            Destroy(_highlightInstance);
            _highlightInstance = null;
        }
        #endregion
    }
}
