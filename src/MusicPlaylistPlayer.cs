/*
 * Plays a list of clips in random order with crossfades, using two AudioSources added at Awake
 * that swap the active and inactive roles after each fade. PlaylistRoutine starts the first clip
 * at full volume and waits until the crossfade length before its end. It then starts the next clip
 * on the inactive source, runs Crossfade and swaps the sources. GetNextClip draws from a bag of
 * unplayed indexes that RefillPlaylist refills once empty, so each assigned clip plays once per
 * round. StartPlaylist stops every coroutine on this component before starting its own.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TheRebirthKnight
  {
    public class MusicPlaylistPlayer : MonoBehaviour
    {
      [Header("Playlist")]
      [SerializeField] private AudioClip[] _clips;

      [Header("Playback")]
      [SerializeField] private float _targetVolume = 1f;
      [SerializeField] private float _crossfadeDuration = 2.5f;
      [SerializeField] private bool _playOnStart = true;

      private AudioSource _sourceA;
      private AudioSource _sourceB;
      private AudioSource _activeSource;
      private AudioSource _inactiveSource;
      private Coroutine _playbackRoutine;
      /// <summary>
      /// Indexes into _clips not yet played in the current round.
      /// </summary>
      private readonly List<int> _remainingIndexes = new List<int>();

      private void Awake()
      {
        _sourceA = gameObject.AddComponent<AudioSource>();
        _sourceB = gameObject.AddComponent<AudioSource>();

        SetupSource(_sourceA);
        SetupSource(_sourceB);

        _activeSource = _sourceA;
        _inactiveSource = _sourceB;

        RefillPlaylist();
      }

      private void Start()
      {
        if (_playOnStart)
          StartPlaylist();
      }

      private void SetupSource(AudioSource source)
      {
        source.playOnAwake = false;
        source.loop = false;
        // Sources start silent and non-looping; the playlist decides when each clip ends and how
        // loud it is.
        source.volume = 0f;
      }

      public void StartPlaylist()
      {
        if (_clips == null || _clips.Length == 0)
          return;

        // Restarting stops the previous loop, its crossfade and a stop's fade-out, and silences
        // the source not about to play, so two playlists never drive the sources at once.
        StopAllCoroutines();
        _inactiveSource.Stop();

        _playbackRoutine = StartCoroutine(PlaylistRoutine());
      }

      public void StopPlaylist(float fadeOutDuration = 1f)
      {
        if (_playbackRoutine != null)
        {
          // Also stops a running crossfade, which would otherwise stop a source later.
          StopAllCoroutines();
          _playbackRoutine = null;
        }

        // The fade runs on its own, even if no playlist was playing; StartPlaylist stops it.
        StartCoroutine(FadeOutAndStopBoth(fadeOutDuration));
      }

      private IEnumerator PlaylistRoutine()
      {
        AudioClip firstClip = GetNextClip();
        if (firstClip == null)
          yield break;

        _activeSource.clip = firstClip;
        _activeSource.volume = _targetVolume;
        _activeSource.Play();

        while (true)
        {
          if (_activeSource.clip == null)
            yield break;

          // Example: a 120-second clip with a 2.5-second fade waits 117.5 seconds. A clip shorter
          // than the fade hands over at once.
          float waitSeconds = Mathf.Max(0f, _activeSource.clip.length - _crossfadeDuration);
          yield return new WaitForSeconds(waitSeconds);

          AudioClip nextClip = GetNextClip();
          if (nextClip == null)
            yield break;

          _inactiveSource.clip = nextClip;
          _inactiveSource.volume = 0f;
          _inactiveSource.Play();

          // Waiting on the nested coroutine delays the swap until the fade is done, so
          // _activeSource always names the source that is now loud.
          yield return StartCoroutine(Crossfade(_activeSource, _inactiveSource, _crossfadeDuration));
          SwapSources();
        }
      }

      private IEnumerator Crossfade(AudioSource from, AudioSource to, float duration)
      {
        // A zero or negative duration switches at once, and on this path the old clip is not
        // cleared.
        if (duration <= 0f)
        {
          from.volume = 0f;
          from.Stop();
          to.volume = _targetVolume;
          yield break;
        }

        float time = 0f;
        // The outgoing source fades from whatever volume it has, while the incoming one always
        // ramps up from zero.
        float fromStartVolume = from.volume;

        while (time < duration)
        {
          time += Time.deltaTime;
          float t = Mathf.Clamp01(time / duration);

          from.volume = Mathf.Lerp(fromStartVolume, 0f, t);
          to.volume = Mathf.Lerp(0f, _targetVolume, t);

          yield return null;
        }

        from.volume = 0f;
        from.Stop();
        from.clip = null;
        to.volume = _targetVolume;
      }

      /// <summary>
      /// With a zero duration the loop is skipped and both sources stop immediately.
      /// </summary>
      private IEnumerator FadeOutAndStopBoth(float duration)
      {
        float startA = _sourceA.volume;
        float startB = _sourceB.volume;
        float time = 0f;

        while (time < duration)
        {
          time += Time.deltaTime;
          float t = Mathf.Clamp01(time / duration);

          _sourceA.volume = Mathf.Lerp(startA, 0f, t);
          _sourceB.volume = Mathf.Lerp(startB, 0f, t);

          yield return null;
        }

        _sourceA.Stop();
        _sourceB.Stop();

        _sourceA.clip = null;
        _sourceB.clip = null;
        _sourceA.volume = 0f;
        _sourceB.volume = 0f;
      }

      private void SwapSources()
      {
        AudioSource temp = _inactiveSource;
        _inactiveSource = _activeSource;
        _activeSource = temp;
      }

      private AudioClip GetNextClip()
      {
        if (_clips == null || _clips.Length == 0)
          return null;

        // A new round can begin with the clip that ended the previous one, so a clip may repeat
        // back to back.
        if (_remainingIndexes.Count == 0)
          RefillPlaylist();
        // Every slot may be unassigned, and then there is nothing to play.
        if (_remainingIndexes.Count == 0)
          return null;

        int randomSlot = Random.Range(0, _remainingIndexes.Count);
        int clipIndex = _remainingIndexes[randomSlot];

        _remainingIndexes.RemoveAt(randomSlot);

        return _clips[clipIndex];
      }

      private void RefillPlaylist()
      {
        _remainingIndexes.Clear();

        for (int i = 0; i < _clips.Length; i++)
        {
          if (_clips[i] != null)
            _remainingIndexes.Add(i);
        }
      }
    }
  }
