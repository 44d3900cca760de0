/*
 * Abstract base for weapons that holds the weapon data, points and animator. By default, Update
 * counts down a reload timer and calls OnReloadComplete when it reaches zero; a subclass whose
 * Update override skips base.Update skips that timer.
 */
using UnityEngine;

namespace TheRebirthKnight
{
	public abstract class WeaponBase : MonoBehaviour
	{
		[Header("Базовые параметры")]
		[SerializeField] protected WeaponSO _weaponData;

		[Header("Точки")]
		[SerializeField] protected Transform _muzzlePoint;
		[SerializeField] protected Transform _ejectPoint;

		[Header("Компоненты")]
		[SerializeField] protected Animator _animator;

		protected bool _isReloading;
		protected float _reloadTimer;
		protected bool _canShoot = true;

		public abstract void TryShoot();
		public abstract void Reload();

		protected virtual void Awake() { }
		protected virtual void Update()
		{
			HandleReloadTimer();
		}

		protected virtual void HandleReloadTimer()
		{
			if (!_isReloading) return;

			_reloadTimer -= Time.deltaTime;
			if (_reloadTimer <= 0f)
			{
				_isReloading = false;
				OnReloadComplete();
			}
		}

		protected virtual void OnReloadComplete() { }

		protected float GetDamage()
		{
			// Damage comes only from the current player runtime; with no player or runtime it is
			// 0.
			return PlayerManager.Instance?.Current?.damage ?? 0f;
		}

		protected void PlayAnim(int stateHash)
		{
			if (_animator == null) return;
			_animator.Play(stateHash, 0, 0f);
			// Play restarts the state from its beginning on layer 0, and Update(0) evaluates the
			// animator at once so the change shows this frame.
			_animator.Update(0f);
		}
	}
}
