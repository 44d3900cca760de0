/*
 * Animates a pooled soul in three chained tweens. It pops from zero scale to the set size after
 * _delay, bursts to a random point within _burstRadius, then flies in an arc to the player's
 * current position before despawning. Each stage starts the next from its OnComplete, and
 * OnDisable kills tweens targeting the transform when it returns to the pool.
 */
using UnityEngine;
using DG.Tweening;
using Lean.Pool;

namespace TheRebirthKnight
{
    public class SoulPickup : MonoBehaviour
    {
        [Header("Полёт к игроку")]
        [SerializeField] private float _flyDuration = 0.8f;
        [SerializeField] private float _arcHeight = 2.5f;

        [Header("Разлёт от центра")]
        [SerializeField] private float _burstRadius = 1.2f;
        [SerializeField] private float _burstDuration = 0.25f;
        [SerializeField] private Ease _burstEase = Ease.OutCubic;

        [Header("Размер")] 
        [SerializeField] private Vector3 size;
        
        [Header("Эффект")]
        [SerializeField] private float _scalePopDuration = 0.15f;
        [SerializeField] private float _delay;

        private Transform _player;

        public void SetDelay(float delay)
        {
            // The value is read when OnEnable builds the pop tween, so it applies to the next
            // enable after the call.
            _delay = delay;
        }

        private void OnEnable()
        {
            // Starting from zero scale makes every pooled reuse pop in again rather than keep a
            // leftover scale.
            transform.localScale = Vector3.zero;
            
            transform.DOScale(size, _scalePopDuration)
                .SetDelay(_delay)
                .SetEase(Ease.OutBack)
                .OnComplete(BurstOut);
        }

        private void BurstOut() 
        {
            // Random.onUnitSphere gives a direction in 3D, so the burst can also go up or down.
            Vector3 randomDir = Random.onUnitSphere;
            Vector3 burstPos = transform.position + randomDir * _burstRadius;

            transform.DOMove(burstPos, _burstDuration)
                .SetEase(_burstEase)
                .OnComplete(FlyToPlayer);
        }

        private void FlyToPlayer()
        {
            // The player transform is fetched only when the flight starts, and per frame it is
            // null-checked so a missing player freezes the soul in place.
            _player = PlayerController.Instance.transform;
            Vector3 startPos = transform.position;

            DOVirtual.Float(0f, 1f, _flyDuration, t =>
            {
                if (_player == null)
                {
                    return;
                }

                Vector3 targetPos = _player.position;
                // Only the start is fixed; the end follows the player's position each frame, so
                // the soul homes in on a moving player.
                Vector3 pos = Vector3.Lerp(startPos, targetPos, t);

                // The sine term is 0 at t=0 and t=1 and peaks at t=0.5. With a height of 2.5 the
                // soul rises 2.5 above the straight line at mid-flight.
                var arc = Mathf.Sin(t * Mathf.PI) * _arcHeight;
                pos.y += arc;

                transform.position = pos;
            }).SetEase(Ease.InOutSine).OnComplete(OnReachPlayer);
        }

        private void OnReachPlayer()
        {
            LeanPool.Despawn(gameObject);
        }

        private void OnDisable()
        {
            DOTween.Kill(transform);
            transform.DOKill();
        }
    }
}
