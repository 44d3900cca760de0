using UnityEngine;

namespace TheRebirthKnight
{
    /// <summary>
    /// Burn damage over time. Values come from Configure; the inspector duration and interval are
    /// only defaults.
    /// </summary>
    public class BurnEffect : BaseEffect
    {
        // Задаётся через Configure
        private float _damagePerTick;

        protected override void OnEffectStart()
        {
            // Урон рассчитан снаружи через Configure()
        }

        protected override void OnEffectTick()
        {
            if (_player == null)
            {
                return;
            }
            
            _player.TakeDamage(_damagePerTick);
        }

        protected override void OnEffectEnd()
        {
            
        }

        /// <summary> Пересчёт параметров. Вызывать из логики рефрешей </summary>
        public void Configure(float totalDuration, float tick, float dmgPerTick)
        {
            // tickInterval is read at every wait, but duration is read only on start or reset, so
            // a running burn picks up the new interval right away.
            duration = totalDuration;
            tickInterval = tick;
            _damagePerTick = dmgPerTick;
        }
        
        /// <summary> Рефреш: сбрасывает таймер или стартует заново, если уже затух </summary>
        public void Refresh()
        {
            // While active, only the timer resets. Ticking keeps its current phase and no extra
            // start tick happens.
            if (IsActive)
            {
                ResetDuration();
                return;
            }
            
            Apply();
        }
    }
}
