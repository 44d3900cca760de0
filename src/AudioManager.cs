/*
 * Plays all game sound and survives scene loads, using one looping music source, one looping
 * ambience source and a pool of SFX sources, all made as children at startup. Gameplay systems
 * raise static events on several buses, and the handlers pass them to the public play methods.
 * Each play method borrows a pool source that isn't playing, sets it up as 2D, placed at a point,
 * or following a transform, and plays it. Music and ambience changes run as coroutines that fade
 * the old clip out over half the time and the new one in over the other half. Group volumes come
 * from linear 0–1 values turned into decibels.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace TheRebirthKnight
{
    public class AudioManager : MonoBehaviour
    {
        /// <summary>
        /// Set by the first Awake; any later copy destroys itself and leaves this unchanged.
        /// </summary>
        public static AudioManager Instance { get; private set; }

        [Header("Audio Mixer")]
        [SerializeField] private AudioMixer _mixer;

        /// <summary>
        /// PlayRandomPitchSFX and PlaySFXAtPoint put this group on the source they borrow, and it
        /// stays on that pooled source afterwards.
        /// </summary>
        [SerializeField] private AudioMixerGroup _audioSFXGroup;

        [Header("Пул SFX")]
        [SerializeField] private int _sfxPoolSize = 10;

        private AudioSource _musicSource;
        private AudioSource _ambienceSource;
        /// <summary>
        /// An entry can turn into a destroyed object when a transform it followed is destroyed;
        /// GetFreeSFXSource replaces such entries in place.
        /// </summary>
        private readonly List<AudioSource> _sfxPool = new List<AudioSource>();

        public AudioSource MusicSource => _musicSource;

        private void Awake()
        {
            // A second manager destroys its own object and builds no sources.
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
            // Also keeps the child sources alive across scene loads.
            DontDestroyOnLoad(gameObject);

            // Sources are built before the pool is prewarmed, and both depend on _mixer already
            // being assigned.
            CreateSources();
            BuildSFXPool();
            PrewarmSFXPool();
        }

        private void OnEnable()
        {
            // HandlePlaySFX is overloaded; the overload each event binds to depends on that
            // event's delegate type, either the clip alone or the clip with a volume.
            PlayerEventBus.OnPlaySFX += HandlePlaySFX;
            EventChest.OnPlaySFX += HandlePlaySFX;
            EnemyEventBus.OnPlaySFX += HandlePlaySFX;
            AudioEventBus.OnPlaySFX += HandlePlaySFX;
            TrapEventBus.OnPlaySFX += HandlePlaySFX;
            EventMerchant.OnPlaySFX += HandlePlaySFX;
            EventMerchant.OnPlaySFXAttached += HandleMerchantPlaySFXAttached;

            AudioEventBus.OnPlayRandomPitchSFX += HandleRandomPitchSFX;

            AudioEventBus.OnPlaySFXAtPoint += HandlePlaySFXAtPoint;
            AudioEventBus.OnPlaySFXAttached += HandlePlaySFXAttached;
            AudioEventBus.OnPlayMusic += HandlePlayMusic;
            AudioEventBus.OnPlayAmbience += HandlePlayAmbience;

            EnemyEventBus.OnPlaySFXAttached += HandlePlaySFXAttached;

            TrapEventBus.OnPlaySFXAtPoint += HandlePlaySFXAtPoint;

        }

        private void OnDisable()
        {
            // Removes each subscription made in OnEnable, so a disabled or destroyed manager no
            // longer gets events.
            PlayerEventBus.OnPlaySFX -= HandlePlaySFX;
            EventChest.OnPlaySFX -= HandlePlaySFX;
            EventMerchant.OnPlaySFX -= HandlePlaySFX;
            EventMerchant.OnPlaySFXAttached -= HandleMerchantPlaySFXAttached;
            AudioEventBus.OnPlaySFX -= HandlePlaySFX;
            AudioEventBus.OnPlayRandomPitchSFX -= HandleRandomPitchSFX;
            AudioEventBus.OnPlaySFXAtPoint -= HandlePlaySFXAtPoint;
            AudioEventBus.OnPlaySFXAttached -= HandlePlaySFXAttached;
            AudioEventBus.OnPlayMusic -= HandlePlayMusic;
            AudioEventBus.OnPlayAmbience -= HandlePlayAmbience;
            EnemyEventBus.OnPlaySFX -= HandlePlaySFX;
            EnemyEventBus.OnPlaySFXAttached -= HandlePlaySFXAttached;
            TrapEventBus.OnPlaySFX -= HandlePlaySFX;
            TrapEventBus.OnPlaySFXAtPoint -= HandlePlaySFXAtPoint;
        }

        // ── Создание источников ────────────────────────────────

        private void CreateSources()
        {
            // Both loop and stay 2D; FadeAndSwitch swaps their clip.
            _musicSource = CreateSource("Music", "Music", loop: true);
            _ambienceSource = CreateSource("Ambience", "Ambience", loop: true);
        }

        private AudioSource CreateSource(string goName, string mixerGroup, bool loop = false)
        {
            GameObject go = new GameObject($"Audio_{goName}");
            // Parenting under the manager keeps the source alive with it, and it gives
            // ReturnToPool somewhere to put attached sources back.
            go.transform.SetParent(transform);
            AudioSource src = go.AddComponent<AudioSource>();
            // Takes the first group that FindMatchingGroups returns for the name, so the mixer
            // needs a group matching "Music", "Ambience" and "SFX".
            src.outputAudioMixerGroup = _mixer?.FindMatchingGroups(mixerGroup)?[0];
            src.playOnAwake = false;
            src.loop = loop;
            src.spatialBlend = 0f; // Default 2D
            return src;
        }

        private void BuildSFXPool()
        {
            // Slots are named SFX_0 to SFX_{n-1}, the same names GetFreeSFXSource uses when it
            // remakes a slot.
            for (int i = 0; i < _sfxPoolSize; i++)
                _sfxPool.Add(CreateSource($"SFX_{i}", "SFX"));
        }

        // ── Музыка и амбиент ───────────────────────────────────

        public void PlayMusic(AudioClip clip, float volume = 1f, float fadeDuration = 1.0f)
        {
            // A clip that is already playing is ignored, so repeated requests don't restart the
            // track. A fade-out stops the source but leaves the clip assigned; that clip plays again.
            if (clip == null || (_musicSource.clip == clip && _musicSource.isPlaying)) return;
            // The whole fade takes fadeDuration; with 1 second the old clip fades out over 0.5 s
            // and the new one fades in over 0.5 s.
            StartCoroutine(FadeAndSwitch(_musicSource, clip, volume, fadeDuration));
        }

        /// <summary>
        /// The current volume fades to zero and the source stops, then the old volume is put back
        /// on it.
        /// </summary>
        public void StopMusic(float fadeDuration = 1f) =>
            StartCoroutine(FadeOut(_musicSource, fadeDuration));

        public void PlayAmbience(AudioClip clip, float volume = 1f, float fadeDuration = 1.0f)
        {
            // Follows the same rule as PlayMusic: a null clip or the clip already playing is
            // ignored.
            if (clip == null || (_ambienceSource.clip == clip && _ambienceSource.isPlaying)) return;
            StartCoroutine(FadeAndSwitch(_ambienceSource, clip, volume, fadeDuration));
        }

        public void StopAmbience(float fadeDuration = 1f) =>
            StartCoroutine(FadeOut(_ambienceSource, fadeDuration));

        // ── SFX ────────────────────────────────────────────────

        public void PlaySFX(AudioClip clip, float volume = 1f)
        {
            if (clip == null) return;
            // Can cut off the sound in slot 0 when every source is busy.
            AudioSource src = GetFreeSFXSource();
            src.spatialBlend = 0f; // Guaranteed 2D
            // A pooled source may still hold the pitch from an earlier random-pitch play.
            src.pitch = 1f;
            src.volume = volume;
            src.clip = clip;
            src.Play();
        }

        public void PlayRandomPitchSFX(AudioClip clip, float pitchRandomMultiplier = 1)
        {
            // Volume and spatial blend stay as this source's last use left them.
            AudioSource src = GetFreeSFXSource();

            src.clip = clip;
            src.outputAudioMixerGroup = _audioSFXGroup;
            // Goes below or above normal pitch with equal chance. A multiplier of 2 gives either
            // 0.5–1 or 1–2. The other plays set the pitch back to 1.
            if (Random.value < 0.5)
                src.pitch = Random.Range(1f / pitchRandomMultiplier, 1f);
            else
                src.pitch = Random.Range(1f, pitchRandomMultiplier);
            // Play, not PlayOneShot, so the source counts as busy until the clip ends.
            src.Play();
        }

        public void PlaySFXAtPoint(AudioClip clip, Vector3 position, float volume = 1f)
        {
            if (clip == null) return;
            AudioSource src = GetFreeSFXSource();
            // Sets a world position; the source stays a child of the manager.
            src.transform.position = position;
            src.outputAudioMixerGroup = _audioSFXGroup;
            src.clip = clip;
            src.volume = volume;
            // Fully 3D, so loudness and panning depend on distance from the listener.
            src.spatialBlend = 1f;
            src.pitch = 1f;
            src.Play();
        }

        /// <summary>
        /// Тридименсиональный 3д звук
        /// </summary>
        public void PlaySFXAttached(AudioClip clip, Transform parent, float volume = 1f)
        {
            if (clip == null) return;
            AudioSource src = GetFreeSFXSource();
            // The source follows the target until ReturnToPool reparents it. Destroying the target
            // before then also destroys this pooled source as its child; GetFreeSFXSource makes
            // that slot again.
            src.transform.SetParent(parent);
            // Puts the source at the target's origin.
            src.transform.localPosition = Vector3.zero;
            src.spatialBlend = 1f;
            src.pitch = 1f;
            src.volume = volume;
            src.clip = clip;
            src.Play();
            // Pitch is 1, so clip.length is how long it plays; WaitForSeconds counts scaled time.
            StartCoroutine(ReturnToPool(src, clip.length));
        }

        // ── Громкость по группам ───────────────────────────────

        public void SetMasterVolume(float value)   => _mixer?.SetFloat("Master",        ToDecibel(value));
        /// <summary>
        /// Each setter writes an exposed mixer parameter by its name and does nothing without a
        /// mixer.
        /// </summary>
        public void SetMusicVolume(float value)    => _mixer?.SetFloat("MusicVolume",   ToDecibel(value));
        public void SetSFXVolume(float value)      => _mixer?.SetFloat("SFXVolume",     ToDecibel(value));
        public void SetAmbienceVolume(float value) => _mixer?.SetFloat("AmbienceVolume",ToDecibel(value));

        // ── Event Bus handlers ─────────────────────────────────

        private void HandlePlaySFX(AudioClip clip)
        {
            // Events that carry no volume play at full volume.
            PlaySFX(clip, 1f);
        }

        private void HandleRandomPitchSFX(AudioClip clip, float pitchRandomMultiplier)
        {
            PlayRandomPitchSFX(clip, pitchRandomMultiplier);
        }

        /// <summary>
        /// This overload is chosen for events that pass their own volume.
        /// </summary>
        private void HandlePlaySFX(AudioClip clip, float volume) { PlaySFX(clip, volume); }
        private void HandlePlaySFXAtPoint(AudioClip c, Vector3 p, float v) { PlaySFXAtPoint(c, p, v); }
        private void HandlePlaySFXAttached(AudioClip c, Transform t, float v) { PlaySFXAttached(c, t, v); }
        
        private void HandleMerchantPlaySFXAttached(AudioClip c, Transform t)
        {
            // The merchant's attached event has no volume, so it plays at 1.
            PlaySFXAttached(c, t, 1f);
        }

        private void HandlePlayMusic(AudioClip c, float v, float f) { PlayMusic(c, v, f); }
        private void HandlePlayAmbience(AudioClip c, float v, float f) { PlayAmbience(c, v, f); }

        // ── Корутины ───────────────────────────────────────────

        private IEnumerator FadeAndSwitch(AudioSource source, AudioClip newClip, float targetVolume, float duration)
        {
            // yield return on StartCoroutine waits until the fade-out has finished before the clip
            // is swapped.
            yield return StartCoroutine(FadeOut(source, duration * 0.5f));
            source.clip = newClip;
            // FadeOut put the old volume back after stopping, so the volume must be zeroed here or
            // the new clip would start loud.
            source.volume = 0f;
            source.Play();
            yield return StartCoroutine(FadeIn(source, targetVolume, duration * 0.5f));
        }

        private IEnumerator FadeOut(AudioSource source, float duration)
        {
            float start = source.volume;
            // t grows by scaled frame time, so a fade moves only while game time runs; a duration
            // of 0 or less skips the loop and stops at once.
            for (float t = 0; t < duration; t += Time.deltaTime)
            {
                // Example: start 0.8, duration 1, t 0.25 gives 0.6.
                source.volume = Mathf.Lerp(start, 0f, t / duration);
                yield return null;
            }
            source.Stop();
            // Restoring the volume lets the next Play start at the old level unless the caller
            // sets its own.
            source.volume = start;
        }

        private IEnumerator FadeIn(AudioSource source, float targetVolume, float duration)
        {
            for (float t = 0; t < duration; t += Time.deltaTime)
            {
                source.volume = Mathf.Lerp(0f, targetVolume, t / duration);
                yield return null;
            }
            // The last loop pass ends with t/duration below 1, so the exact target is set here.
            source.volume = targetVolume;
        }

        private IEnumerator ReturnToPool(AudioSource src, float delay)
        {
            yield return new WaitForSeconds(delay);
            // Unity's null check is true when the source was destroyed along with the object it
            // followed.
            if (src == null) yield break;
            // Reparenting stops it following that target, so it is no longer destroyed with it.
            src.transform.SetParent(transform);
            src.Stop();
            src.clip = null;
        }

        private AudioSource GetFreeSFXSource()
        {
            // A source is free when it isn't playing. When all are busy, slot 0 is taken over and
            // its current sound is cut. A slot destroyed with the object it followed is made again.
            for (int i = 0; i < _sfxPool.Count; i++)
            {
                // Unity's == treats a destroyed source as null, so the slot is rebuilt with its
                // original name.
                if (_sfxPool[i] == null) _sfxPool[i] = CreateSource($"SFX_{i}", "SFX");
                if (!_sfxPool[i].isPlaying) return _sfxPool[i];
            }

            Debug.LogWarning("[AudioManager] SFX пул заполнен!");
            // Falls back to cutting slot 0 whatever it is playing.
            return _sfxPool[0];
        }
        
        private float ToDecibel(float value) =>
            value > 0.0001f ? Mathf.Log10(value) * 20f : -80f;

        private void PrewarmSFXPool()
        {
            // Plays and stops each source once with no clip, before any real sound uses the pool.
            foreach (AudioSource src in _sfxPool)
            {
                src.clip = null;
                src.Play();
                src.Stop();
            }
        }
    }
}
