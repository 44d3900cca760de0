/*
 * Tests sound playback and several level components: the SFX pool, the event buses, music fades
 * and the menu playlist, footsteps, a trigger zone, the companion, a beam and billboard, an enemy
 * jump link, a stuck-enemy zone, collider removal and a looping effect. The host's "sounds"
 * command lists each playing source as "source: clip volume", or "silence". Playing filters those
 * lines by substring. Starts turns them into counts of sound starts by watching the number of
 * matching lines frame by frame.
 */
using System.Collections.Generic;
using System.Linq;
using TheRebirthKnight.Host;
using UnityEngine;
using Xunit;

namespace TheRebirthKnight.Tests
{
    /// <summary>Issue 10: sound, the companion, beam, billboard, jump link, stuck-enemy zone, collider remover, effect loop.</summary>
    public class SoundTests
    {
        /// <summary>
        /// The match is a plain substring, so a source name such as Audio_Music, a clip name or a
        /// full line with its volume all work as filters.
        /// </summary>
        static string[] Playing(GameHost host, string what) => host.Execute("sounds").Split('\n').Where(l => l.Contains(what)).ToArray();

        /// <summary>How often a sound containing <paramref name="what"/> starts in the next seconds.</summary>
        static int Starts(GameHost host, string what, float seconds)
        {
            int starts = 0, before = 0;
            for (int i = 0; i < seconds / Time.FrameLength; i++)
            {
                int now = Playing(host, what).Length;
                // A start is counted only when the number of matching lines rises. Two sounds
                // starting in the same frame count once, and one ending as another starts counts
                // as none.
                if (now > before) starts++;
                before = now;
                host.Frames(1);
            }
            return starts;
        }

        [Fact]
        public void SfxPoolReturnsASourceOnceItsClipEnds()
        {
            GameHost host = Play.Boot();
            for (int i = 0; i < 10; i++) AudioEventBus.RaisePlaySFX(Kit.Clip("Hit" + i, 0.5f));
            Assert.DoesNotContain(host.Log, l => l.Contains("SFX пул заполнен"));
            AudioEventBus.RaisePlaySFX(Kit.Clip("Extra", 0.5f));
            // Ten 0.5 s clips fit the pool. The eleventh logs the full-pool warning exactly once
            // and plays on the first source, Audio_SFX_0.
            Assert.Single(host.Log, l => l == "[warning] [AudioManager] SFX пул заполнен!");
            Assert.Equal("Audio_SFX_0: Extra 1.00", Playing(host, "Extra").Single());
            host.Wait(0.6f);
            // Once every 0.5 s clip has ended, no source plays. The next clip finds a free source,
            // so no second warning is logged.
            Assert.Equal("silence", host.Execute("sounds"));
            AudioEventBus.RaisePlaySFX(Kit.Clip("Again", 0.5f));
            Assert.Single(host.Log, l => l.Contains("SFX пул заполнен"));
            Assert.Single(Playing(host, "Again"));
        }

        [Fact]
        public void NullClipOnABusPlaysNothing()
        {
            GameHost host = Play.Boot();
            AudioEventBus.RaisePlaySFX(null);
            AudioEventBus.RaisePlayMusic(null);
            PlayerEventBus.RaisePlaySFX(null);
            // An array holding only null is handled the same way as a single null.
            PlayerEventBus.RaisePlaySFXRandom(new AudioClip[] { null });
            EnemyEventBus.RaisePlaySFX(null);
            TrapEventBus.RaisePlaySFXAtPoint(null, Vector3.zero);
            AudioManager.Instance.PlaySFX(null);
            host.Frames(1);
            Assert.Equal("silence", host.Execute("sounds"));
            Assert.DoesNotContain(host.Log, l => l.StartsWith("[error]"));
        }

        [Fact]
        public void AudioManagerPlaysTheBusesFadesMusicAndFollowsTheMixer()
        {
            GameHost host = Play.Menu();
            AudioManager audio = AudioManager.Instance;
            Assert.Equal("Music", audio.MusicSource.outputAudioMixerGroup.name);
            // After one second the music is at full volume 1.00.
            AudioEventBus.RaisePlayMusic(Kit.Clip("Song_A", 60f), 1f, 1f);
            host.Wait(1.1f);
            Assert.Equal("Audio_Music: Song_A 1.00", Playing(host, "Audio_Music").Single());
            AudioEventBus.RaisePlayMusic(Kit.Clip("Song_B", 60f), 1f, 2f);
            host.Wait(0.5f);
            // The switch stays on one music source. Half a second into the 2 s change Song_A is at
            // 0.50, consistent with the old track fading out over the first half and Song_B fading
            // in over the second.
            Assert.Equal("Audio_Music: Song_A 0.50", Playing(host, "Audio_Music").Single());
            host.Wait(2f);
            Assert.Equal("Audio_Music: Song_B 1.00", Playing(host, "Audio_Music").Single());
            PlayerEventBus.RaisePlaySFX(Kit.Clip("P", 1f));
            EnemyEventBus.RaisePlaySFX(Kit.Clip("E", 1f));
            AudioEventBus.RaisePlaySFXAttached(Kit.Clip("A", 1f), audio.transform);
            TrapEventBus.RaisePlaySFXAtPoint(Kit.Clip("T", 1f), Vector3.zero, 0.5f);
            string sounds = host.Execute("sounds");
            // The trap sound keeps the 0.5 volume passed with it.
            foreach (string s in new[] { ": P 1.00", ": E 1.00", ": A 1.00", ": T 0.50" }) Assert.Contains(s, sounds);
        }

        [Fact]
        public void LevelStartsItsMusicAndTheMenuShufflesItsPlaylist()
        {
            GameHost host = Play.Menu();
            var started = new List<string>();
            string[] before = { };
            for (int i = 0; i < 1800; i++)
            {
                // The second space-separated token of each line is the clip name.
                string[] now = Playing(host, "MenuMusic").Select(l => l.Split(' ')[1]).ToArray();
                // Except picks the clip that was not playing before. When nothing new appears,
                // DefaultIfEmpty falls back to the first line's clip.
                if (now.Length > before.Length) started.Add(now.Except(before).DefaultIfEmpty(now[0]).First());
                before = now;
                host.Frames(1);
            }
            Assert.True(started.Count >= 4, string.Join(",", started));
            // Sorting lets the first three starts come in any order, but they must be the three
            // themes, each once.
            Assert.Equal(new[] { "Menu_Theme_A", "Menu_Theme_B", "Menu_Theme_C" }, started.Take(3).OrderBy(s => s));

            host.Execute("click Play_Button");
            host.Execute("click No_Button");
            host.Wait(2.5f);
            // Entering the level stops the menu playlist and starts the level music at 0.80 and
            // the ambience at 0.50.
            Assert.Empty(Playing(host, "MenuMusic"));
            Assert.Equal("Audio_Music: Music_LV_01 0.80", Playing(host, "Audio_Music").Single());
            Assert.Equal("Audio_Ambience: Ambience_Dungeon 0.50", Playing(host, "Audio_Ambience").Single());
        }

        [Fact]
        public void MenuPlaylistRestartedDuringACrossfadeOrAStopsFadeKeepsPlaying()
        {
            GameHost host = Play.Menu();
            var playlist = Play.Find<MusicPlaylistPlayer>("MenuMusic");
            // Two menu sources at once means a crossfade is under way. Restarting then must leave
            // one source playing the same clip 3 s later.
            Assert.True(host.Until(() => Playing(host, "MenuMusic").Length == 2, 20f)); // a crossfade
            playlist.StartPlaylist();
            string playing = Playing(host, "MenuMusic").Single();
            host.Wait(3f);
            Assert.Equal(playing, Playing(host, "MenuMusic").Single());

            playlist.StopPlaylist();
            host.Wait(0.5f);
            // The restart comes half a second into the stop's fade. One second later a single
            // source plays at 0.70 instead of fading on out.
            playlist.StartPlaylist();
            host.Wait(1f);
            Assert.EndsWith(" 0.70", Playing(host, "MenuMusic").Single());
        }

        [Fact]
        public void GoingBackToTheMenuStopsTheLevelMusicAndAmbienceAndAReplayPlaysThemAgain()
        {
            GameHost host = Play.Menu();
            foreach (string button in new[] { "MainMenu_Button", "Quit_Button" })
            {
                host.Execute("click Play_Button");
                host.Execute("click No_Button");
                // Waits up to 3 s for both level sounds at their set volumes. The second loop pass
                // checks that a replay brings them back.
                Assert.True(host.Until(() => Playing(host, "Audio_Music: Music_LV_01 0.80").Length == 1
                    && Playing(host, "Audio_Ambience: Ambience_Dungeon 0.50").Length == 1, 3f));
                host.Execute("key Escape");
                host.Execute("click " + button);
                host.Wait(1.1f);
                Assert.Empty(Playing(host, "Audio_Music"));
                Assert.Empty(Playing(host, "Audio_Ambience"));
                Assert.Single(Playing(host, "MenuMusic"));
            }
        }

        [Fact]
        public void PoolSourcesDestroyedWithTheLevelAreMadeAgain()
        {
            GameHost host = Play.Level();
            Assert.Single(Playing(host, "Spawn_Attached"));
            host.Execute("key Escape");
            host.Execute("click MainMenu_Button");
            host.Wait(0.5f);
            host.Execute("click Play_Button");
            host.Execute("click No_Button");
            host.Wait(1f);
            host.Execute("key Mouse0");
            Assert.Single(Playing(host, "Spawn_Attached"));
            Assert.Single(Playing(host, "CrossbowShot"));
            // After the level is reloaded, the attached spawn sound and the crossbow shot each
            // play once, and nothing is logged about a disabled audio source.
            Assert.DoesNotContain(host.Log, l => l.Contains("disabled audio source"));
        }

        [Fact]
        public void PlayerStepsJumpsAndHurtsAndSpawnersPlay()
        {
            GameHost host = Play.Level();
            foreach (string c in new[] { "AtPoint", "Attached", "Global" }) Assert.Single(Playing(host, "Spawn_" + c + " 0.80"));
            host.Execute("aim -45 1 -44");
            host.Execute("hold W");
            int walk = Starts(host, "Step_Walk", 3f);
            host.Execute("hold LeftShift");
            int sprint = Starts(host, "Step_Sprint", 3f);
            host.Execute("release LeftShift");
            host.Execute("release W");
            // The range covers step counts for 3 s of walking, then 3 s of sprinting, which starts
            // more steps in the same time.
            Assert.InRange(walk, 6, 7);
            Assert.InRange(sprint, 9, 11);
            host.Execute("key Space");
            Assert.Single(Playing(host, "Jump_"));

            host.Wait(1f);
            host.Execute("aim -25 1 -36");
            host.Execute("hold W");
            Assert.True(Starts(host, "TakeDamage", 6f) > 0);
            host.Execute("release W");
        }

        [Fact]
        public void TriggerZonePlaysOnceWhenThePlayerEnters()
        {
            GameHost host = Play.Level();
            host.Execute("aim 27 1 -40");
            host.Execute("key W 5.4");
            host.Execute("aim 27 1 -18");
            host.Execute("hold W");
            // The whisper starts exactly once on entry. Leaving and coming back within the next 3
            // s starts it no more.
            Assert.Equal(1, Starts(host, "Zone_Whisper", 5f));
            host.Execute("release W");
            host.Execute("key S 2");
            host.Execute("hold W");
            Assert.Equal(0, Starts(host, "Zone_Whisper", 3f));
            host.Execute("release W");
        }

        [Fact]
        public void CompanionWalksRunsTeleportsAndHitsTheNearestEnemy()
        {
            GameHost host = Play.Level();
            var agent = Play.Find<Pathfinding.FollowerEntity>("Companion");
            Transform player = PlayerController.Instance.transform;
            host.Execute("aim -45 1 -44");
            host.Execute("hold W");
            host.Wait(0.3f);
            Assert.Equal(3.5f, agent.maxSpeed);
            host.Execute("hold LeftShift");
            float jump = 0f, maxSpeed = 0f;
            for (int i = 0; i < 100; i++)
            {
                Vector3 before = agent.transform.position;
                host.Frames(1);
                // The largest single-frame move is kept. A move over 5 units in one frame can only
                // be a teleport, not a run at 6.
                jump = Mathf.Max(jump, Vector3.Distance(before, agent.transform.position));
                maxSpeed = Mathf.Max(maxSpeed, agent.maxSpeed);
            }
            host.Execute("release LeftShift");
            host.Execute("release W");
            host.Wait(2f);
            Assert.Equal(6f, maxSpeed);
            Assert.True(jump > 5f, "teleport " + jump);
            Assert.True(Vector3.Distance(agent.transform.position, player.position) < 3f);

            host.Execute("aim 0 1 -14");
            host.Execute("key W 8");
            host.Wait(3f);
            Assert.Contains(host.Log, l => l.StartsWith("[EnemyBase] ") && l.Contains(": dmg=15,"));

            // Killed in the middle of a swing: no hit lands and the corpse stays where it fell.
            Animator model = Play.Find<Animator>("Companion_Model");
            // Waits for an attack swing in its first fifth, then kills the companion before the
            // hit would land.
            Assert.True(host.Until(() => model.GetCurrentAnimatorStateInfo(0).IsName("Attack") && model.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.2f, 5f));
            int hits = host.Log.Count(l => l.Contains(": dmg=15,"));
            Play.Find<Companion>().TakeDamage(999f);
            host.Wait(1f);
            Assert.Equal(hits, host.Log.Count(l => l.Contains(": dmg=15,")));
            Assert.True(agent.isStopped);
        }

        [Fact]
        public void BeamFollowsItsEndsAndBillboardFacesTheCamera()
        {
            GameHost host = Play.Level();
            const string line = "BeamRenderer_Line: line (38.00, 2.00, -16.00) - (44.00, 2.00, -16.00)";
            Assert.Contains(line, host.Execute("screen"));
            var beam = Play.Find<BeamRenderer>("Beam");
            // Switching the beam off removes its line within two frames, and switching it on
            // brings the line back the next frame.
            beam.SetActive(false);
            host.Frames(2);
            Assert.DoesNotContain("BeamRenderer_Line", host.Execute("screen"));
            beam.SetActive(true);
            host.Frames(1);
            Assert.Contains(line, host.Execute("screen"));
            Object.Destroy(Play.Find<Transform>("Pylon_B").gameObject);
            host.Frames(2);
            Assert.DoesNotContain("BeamRenderer_Line", host.Execute("screen"));

            host.Execute("aim 24 2 -38");
            host.Frames(1);
            Transform sign = Play.Find<BillboardUI>("Merchant_UI").transform;
            Vector3 away = (sign.position - Camera.main.transform.position).normalized;
            // A dot above 0.999 means the sign's forward points within about 2.6° of the direction
            // from the camera to the sign.
            Assert.True(Vector3.Dot(sign.forward, away) > 0.999f);
        }

        [Fact]
        public void EnemyJumpsTheLinkOnAnArc()
        {
            GameHost host = Play.Level();
            float top = 0f;
            EnemyBase jumper = null;
            for (int i = 0; i < 300; i++)
            {
                host.Frames(1);
                // The skeleton at x exactly 30 is taken as the jumper. Once found it is kept, and
                // its highest y is tracked for the rest of the 300 frames.
                jumper ??= Object.FindObjectsByType<SkeletonLight>(FindObjectsSortMode.None).FirstOrDefault(e => e.transform.position.x == 30f);
                if (jumper != null) top = Mathf.Max(top, jumper.transform.position.y);
            }
            Assert.True(top > 1f, "arc top " + top);
            // After the arc it lands near z -2, within 0.3.
            Assert.Equal(-2f, jumper.transform.position.z, 0.3f);
        }

        [Fact]
        public void StuckEnemyIsKilledCollidersAreRemovedAndTheEffectLoops()
        {
            GameHost host = Play.Level();
            Assert.Contains("Удалено обычных коллайдеров (не триггеров): 2", host.Log);
            // The true flag also checks inactive children: after removal every collider left is a
            // trigger.
            Assert.All(Play.Find<RemoveNonTriggerColliders>().GetComponentsInChildren<Collider>(true), c => Assert.True(c.isTrigger));
            GameObject first = Play.Find<ParticleSystem>("Effect_Sparks(Clone)").gameObject;
            Assert.Equal(new Vector3(42f, 0.5f, -4f), first.transform.position);
            host.Wait(2f);
            // A destroyed object compares equal to null, so the first spark is gone after 2 s
            // while a new clone has taken its place.
            Assert.True(first == null);
            Assert.NotNull(Play.Find<ParticleSystem>("Effect_Sparks(Clone)"));
            Assert.DoesNotContain(host.Log, l => l.Contains("УБИВАЕМ"));
            host.Wait(4f);
            Assert.Contains(host.Log, l => l.StartsWith("[StuckZone] 🔥 УБИВАЕМ ЗАСТРЯВШЕГО PathSkeleton"));

            Transform player = PlayerController.Instance.transform; // the zone is no wall: the player walks through it
            // Placed at x 40, z 7 and sent toward z 30 for 2 s, the player must pass z 15, so the
            // zone does not block movement.
            player.position = new Vector3(40f, player.position.y, 7f);
            host.Execute("aim 40 1 30");
            host.Execute("key W 2");
            Assert.True(player.position.z > 15f, "stopped at z " + player.position.z);
        }
    }
}
