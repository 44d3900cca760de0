/*
 * Persistent singleton that tracks the active character and its line of heirs. Score from enemy
 * deaths or AddScore goes to Current. Once that score reaches the threshold in Current's template
 * and a later chain entry exists, a PendingHeir is prepared. On HandleDeath a pending heir becomes
 * Current and the chain index advances; otherwise OnFullDeath is raised. Coin changes are mirrored
 * onto the pending heir and broadcast both through this object's events and PlayerEventBus.
 * EnterRehab and ResetState rebuild the base character.
 */
namespace TheRebirthKnight
{
    using System;
    using UnityEngine;
    using UnityEngine.SceneManagement;

    public class PlayerManager : MonoBehaviour
    {
        public static PlayerManager Instance { get; private set; }
        public Transform PlayerTransform { get; private set; }
        public CharacterRuntimeData Current { get; private set; }
        /// <summary>
        /// Null until an heir is unlocked. There is at most one at a time, and it becomes Current
        /// on the next death.
        /// </summary>
        public CharacterRuntimeData PendingHeir { get; private set; }

        [Header("Цепочка героев (0 = базовый, 1-2 = наследники)")]
        [SerializeField] private CharacterStatsSO[] _heirChain;

        /// <summary>
        /// Index into _heirChain of the template behind Current. Only ActivateHeir raises it, and
        /// the two reset paths set it back to 0.
        /// </summary>
        private int _activeIndex = 0;
        private CardUpgradeSO[] _cardUpgradeSO;

        public event Action<CharacterRuntimeData> OnHeirActivated;
        public event Action<CharacterRuntimeData> OnHeirUnlocked;
        public event Action OnFullDeath;
        public event Action<int> OnScoreChanged;
        public event Action<int> OnCoinsChanged;

        public bool HeirUnlocked => PendingHeir != null;
        /// <summary>
        /// With three chain entries this is true at indices 0 and 1 and false at 2.
        /// </summary>
        public bool HasNextHeir => _activeIndex + 1 < _heirChain.Length;
        public int ScoreThreshold => Current.Source.scoreToUnlockHeir;
        /// <summary>
        /// Never negative: with a threshold of 300 and a score of 250 it returns 50, and with a
        /// score of 400 it returns 0.
        /// </summary>
        public int ScoreUntilHeir => Mathf.Max(0, ScoreThreshold - Current.score);

        public CharacterStatsSO NextHeirSource =>
            HasNextHeir ? _heirChain[_activeIndex + 1] : null;

        private void Awake()
        {
            // A second instance destroys itself, so the first PlayerManager and its run state
            // survive scene loads.
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            // Detached to the scene root before DontDestroyOnLoad, which acts on root objects.
            transform.SetParent(null);
            DontDestroyOnLoad(gameObject);

            // ValidateChain only logs, and indexing an empty or missing chain on the next line
            // still fails.
            ValidateChain();
            Current = new CharacterRuntimeData(_heirChain[_activeIndex]);
        }

        private void OnEnable()
        {
            EnemyEventBus.OnEnemyDied += HandleEnemyDied;
        }
        private void OnDisable()
        {
            EnemyEventBus.OnEnemyDied -= HandleEnemyDied;
        }

        public void AddScore(int amount)
        {
            Current.AddScore(amount);
            OnScoreChanged?.Invoke(Current.score);
            // Checked right after each score change, so crossing the threshold unlocks the heir at
            // once.
            TryUnlockHeir();
        }

        public void AddCoins(int amount)
        {
            Current.AddCoins(amount);
            OnCoinsChanged?.Invoke(Current.coins);

            // The heir is built with its template's startCoins, so this overwrite keeps its
            // balance equal to Current's after any coin change that follows the unlock.
            if (PendingHeir != null)
                PendingHeir.coins = Current.coins;

            PlayerEventBus.RaiseCoinsChanged(Current.coins);
        }

        public bool SpendCoins(int amount)
        {
            bool result = Current.SpendCoins(amount);
            // A failed spend raises no events.
            if (result)
            {
                OnCoinsChanged?.Invoke(Current.coins);
                if (PendingHeir != null)
                    PendingHeir.coins = Current.coins;
                PlayerEventBus.RaiseCoinsChanged(Current.coins);
            }
            return result;
        }

        private void ResetCardStacks()
        {
            if (Current != null)
            {
                // Clears upgrade stacks on both characters and the static history of the upgrade,
                // shop and chest systems, so a new life starts with no recorded picks.
                Current.appliedUpgrades.Clear();
                Current.upgradeMaxStacks.Clear();
            }

            if (PendingHeir != null)
            {
                PendingHeir.appliedUpgrades.Clear();
                PendingHeir.upgradeMaxStacks.Clear();
            }

            UpgradeSystem.ClearHistory();
            ShopSystem.ClearHistory();
            ChestSystem.ClearHistory();
        }

        public void HandleDeath()
        {
            // HUDManager.Instance must exist here. Cards are cleared before the heir takes over.
            if (HeirUnlocked)
            {
                HUDManager.Instance.ClearCards();
                ResetCardStacks();
                ActivateHeir();
            }
            else
            {
                // A full death clears stacks but leaves Current and _activeIndex as they are;
                // EnterRehab or ResetState rebuilds the base character.
                ResetCardStacks();
                Debug.Log("[PlayerManager] Полная смерть → рехаб");
                OnFullDeath?.Invoke();
            }
        }

        public void EnterRehab()
        {
            // State is reset before the scene load so the end-game scene sees the base character.
            ResetCardStacks();
            _activeIndex = 0;
            Current = new CharacterRuntimeData(_heirChain[_activeIndex]);
            PendingHeir = null;
            SceneManager.LoadScene("LV_EndGame");
        }

        private void HandleEnemyDied(EnemyBase enemy) => AddScore(enemy.ScoreReward);
        private void TryUnlockHeir()
        {
            // Nothing happens if an heir is already waiting or the chain has no later entry.
            if (HeirUnlocked || !HasNextHeir) return;
            if (Current.score < ScoreThreshold) return;

            // The heir's template is the next chain entry, while _activeIndex stays put until
            // ActivateHeir.
            CharacterStatsSO heirSO = _heirChain[_activeIndex + 1];
            PendingHeir = CharacterRuntimeData.CreateHeir(Current, heirSO);

            Debug.Log($"[PlayerManager] Открыт наследник: {PendingHeir.characterName} " +
                      $"| HP:{PendingHeir.maxHealth} DMG:{PendingHeir.damage}");

            OnHeirUnlocked?.Invoke(PendingHeir);
        }

        private void ActivateHeir()
        {
            // The index moves with Current, so HasNextHeir and ScoreThreshold now refer to the
            // heir's own template. Since score carries over, an heir already past its own
            // threshold unlocks the next one on the next score gain.
            _activeIndex++;
            Current = PendingHeir;
            PendingHeir = null;

            Debug.Log($"[PlayerManager] В бой вступает {Current.characterName} " +
                      $"(поколение {Current.generation})");

            OnHeirActivated?.Invoke(Current);
        }

        private void ValidateChain()
        {
            if (_heirChain == null || _heirChain.Length == 0)
                Debug.LogError("[PlayerManager] _heirChain пуст! Назначь SO в инспекторе.");
        }

        public void RegisterPlayer(Transform playerTransform)
        {
            PlayerTransform = playerTransform;
        }

        public void ResetState()
        {
            // Same reset as EnterRehab but with no scene load.
            ResetCardStacks();
            _activeIndex = 0;
            PendingHeir = null;
            Current = new CharacterRuntimeData(_heirChain[_activeIndex]);
            Debug.Log("[PlayerManager] Состояние сброшено → новая игра");
        }
    }
}
