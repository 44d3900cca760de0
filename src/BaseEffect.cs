/*
 * Provides a timed effect base. Apply starts a coroutine that calls OnEffectStart, then
 * OnEffectTick once per tickInterval until the duration runs out, and finally OnEffectEnd before
 * destroying its own GameObject. Cancel ends the effect early through the same end hook and
 * destroy. ResetDuration lets a running loop continue with a full timer.
 */
using System.Collections;
using UnityEngine;

namespace TheRebirthKnight
{
    public abstract class BaseEffect : MonoBehaviour
    {
        [Header("Параметры эффекта")]
        [SerializeField] protected float duration = 3f;
        [SerializeField] protected float tickInterval = 0.5f;

        protected PlayerController _player;
        protected Coroutine _effectRoutine;

        /// <summary> Вызывается каждый тик эффекта </summary>
        protected abstract void OnEffectTick();
        /// <summary> Вызывается в начале эффекта </summary>
        protected abstract void OnEffectStart();
        /// <summary> Вызывается в конце эффекта </summary>
        protected abstract void OnEffectEnd();

        /// <summary>
        /// Counts down by tickInterval after each wait. It is read only by the running coroutine,
        /// so resetting it extends an active effect without restarting it.
        /// </summary>
        private float _remainingDuration = 0f;
        public bool IsActive { get; private set; }
        
        /// <summary> Вызывается сразу после AddComponent — до Start() и Apply() </summary>
        public virtual void Initialize(PlayerController player)
        {
            _player = player;
        }
        
        /// <summary>Запуск эффекта. Повторный вызов перезапускает</summary>
        public void Apply()
        {
            // Stopping the old coroutine first keeps two loops from ticking at once. OnEffectEnd
            // is not called for the stopped run, and OnEffectStart runs again for the new one.
            if (_effectRoutine != null)
            {
                StopCoroutine(_effectRoutine);
            }
            
            _effectRoutine = StartCoroutine(EffectRoutine());
        }

        public void Cancel()
        {
            if (_effectRoutine != null)
            {
                StopCoroutine(_effectRoutine);
                _effectRoutine = null;
            }

            IsActive = false;
            // OnEffectEnd runs even if no coroutine was active, so subclasses must tolerate an end
            // without a start.
            OnEffectEnd();
            Destroy(gameObject);
        }

        private IEnumerator EffectRoutine()
        {
            IsActive = true;
            _remainingDuration = duration;
            OnEffectStart();

            // The first tick fires immediately, before any wait. With duration 3 and tickInterval
            // 0.5, ticks fire at remaining 3, 2.5, 2, 1.5, 1 and 0.5, giving six ticks, and the
            // loop exits after the last wait at 0.
            while (_remainingDuration > 0f)
            {
                OnEffectTick();
                yield return new WaitForSeconds(tickInterval);
                _remainingDuration -= tickInterval;
            }

            IsActive = false;
            _effectRoutine = null;
            OnEffectEnd();
            Destroy(gameObject);
        }

        /// <summary> Сбрасывает таймер без пересоздания — для рефреша эффекта </summary>
        public void ResetDuration()
        {
            _remainingDuration = duration;
        }
    }
}
