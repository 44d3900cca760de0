/*
 * Supplies a pooled pickup base. Each frame it runs a subclass hook, advances a magnet that pulls
 * toward the player and spins the object. When a PlayerController enters its trigger it calls the
 * subclass's Collect, plays a random pickup sound and despawns to the LeanPool. The magnet is
 * reset and re-targeted at the player on every enable, so reused pickups start fresh.
 */
using System;
using Lean.Pool;
using UnityEngine;

namespace TheRebirthKnight
{
    [RequireComponent(typeof(Collider))]
    public abstract class PickupBase : MonoBehaviour
    {
        [Header("Магнит")] [SerializeField] private PickupMagnet _magnet = new PickupMagnet();
        /// <summary>
        /// This exposes the magnet so spawners can act on it, as CoinPickup.Init does with Reset.
        /// </summary>
        public PickupMagnet Magnet => _magnet;
        
        [Header("Звуки")]
        [SerializeField] private AudioClip[] _pickupSound;
        
        [Header("Вращение объекта")]
        [SerializeField] private Vector3 _rotationSpeed = new Vector3(0f, 90f, 0f);
        [SerializeField] private Space _space = Space.Self;

        private Collider _col;

        protected virtual void Awake()
        {
            _col = GetComponent<Collider>();
        }

        protected virtual void OnEnable()
        {
            // OnEnable runs on every pool reuse. When PlayerManager or its player transform is
            // missing, the magnet is reset but given no target.
            _magnet.Reset();

            Transform playerTransform = PlayerManager.Instance?.PlayerTransform;
            if (playerTransform != null)
            {
                _magnet.SetTarget(playerTransform);
            }
        }
        
        private void Update()
        {
            OnUpdate();
            // The magnet gets both the transform and the collider cached in Awake.
            _magnet.Tick(transform, _col);
            
            transform.Rotate(_rotationSpeed * Time.deltaTime, _space);
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!other.TryGetComponent<PlayerController>(out var player))
            {
                return;
            }

            // Collect runs before the despawn, so subclasses still see the object active; the
            // despawn then returns it to the pool.
            Collect(player);
            PlayPickupSound();
            
            LeanPool.Despawn(gameObject);
        }

        protected abstract void Collect(PlayerController player);
        protected virtual void OnUpdate() { }

        protected void PlayPickupSound()
        {
            if (_pickupSound == null || _pickupSound.Length == 0)
            {
                return;
            }

            // Random.Range with ints excludes the upper bound, so any index from 0 to Length-1 can
            // be picked.
            var clip = _pickupSound[UnityEngine.Random.Range(0, _pickupSound.Length)];

            AudioEventBus.RaisePlaySFX(clip, 1f);
            Debug.Log("[PlayPickupSound]: " + clip.name);
        }
    }
}
