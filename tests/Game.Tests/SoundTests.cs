/*
 * Checks the sound manager in two ways. Some tests play a real session and read its text screen,
 * where each playing source appears as a line that starts with sound and the quoted clip name.
 * These cover menu music fading in and returning after a pause, the relax-mode track choice and
 * the track change, and ball sounds during a drag. The other tests silence the menu, call
 * SoundManager directly and step Engine.Frame. These cover cross-fades, fade-outs, pause handling
 * and the effect-slot pools. Their expected values treat each Engine.Frame as one thirtieth of a
 * second.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SoundTests
    {
        /// <summary>
        /// Reads the volume as the fourth space-separated token of the clip's screen line. If the
        /// clip has no line, the test fails and prints the whole screen.
        /// </summary>
        static float Volume(Session s, string clip)
        {
            string line = s.Screen().Split('\n').FirstOrDefault(l => l.StartsWith("sound \"" + clip + "\""));
            Assert.True(line != null, clip + " is not playing:\n" + s.Screen());
            return float.Parse(line.Split(' ')[3], System.Globalization.CultureInfo.InvariantCulture);
        }

        [Fact]
        public void MenuMusicFadesInAndComesBackAfterAPause()
        {
            Session s = new Session();
            // At 10.6 s the menu is loaded but its music is still fading in, so the next reading
            // must be higher and settle at 0.5, to two decimal places.
            s.Run("wait 10.6");
            Assert.Equal("Menu", Application.loadedLevelName);
            float early = Volume(s, "MenuMusic");
            s.Run("wait 1.5");
            Assert.True(early < Volume(s, "MenuMusic"));
            Assert.Equal(0.5f, Volume(s, "MenuMusic"), 2);
            // No source is listed while paused, and resuming brings the music back to the same
            // level.
            s.Run("pause", "wait 3");
            Assert.DoesNotContain("sound ", s.Screen());
            s.Run("resume", "wait 3");
            Assert.Equal(0.5f, Volume(s, "MenuMusic"), 2);
        }

        [Fact]
        public void LevelMusicPlaysTheChosenTrackMovesOnAndResumesAfterAPause()
        {
            Session s = Session.AtMenu();
            s.Click("Relax mode");
            // Index 3 is the DOWN button of the music column, and two presses pick the track
            // expected below, Na-09.
            s.Click("DOWN", 3);
            s.Click("DOWN", 3);
            s.Run("wait 5");
            s.Click("GO!");
            s.Run("wait 10");
            Volume(s, "Na-09");
            s.Run("pause");
            Assert.DoesNotContain("sound ", s.Screen());
            s.Run("resume", "wait 3");
            Volume(s, "Na-09");
            // Twenty seconds later the playlist has moved on to Ch-05.
            s.Run("wait 20");
            Volume(s, "Ch-05");
        }

        [Fact]
        public void BallTurningIntoAnIntersectionPlaysABallSound()
        {
            Session s = Session.RelaxGame();
            string line = null;
            // The callback runs after each mouse move and keeps only the first BallSound line it
            // sees, so later screens cannot replace it.
            s.DragRing(0, 36, () => line = line ?? s.Screen().Split('\n').FirstOrDefault(l => l.StartsWith("sound \"BallSound")));
            Assert.NotNull(line);
            // The pitch is the last token of that line and must lie between 0.7 and 1.3.
            float pitch = float.Parse(line.Split(' ').Last(), System.Globalization.CultureInfo.InvariantCulture);
            Assert.InRange(pitch, 0.7f, 1.3f);
        }

        /// <summary>
        /// Starts a session only to reach the menu scene, then stops every source so direct calls
        /// begin from silence; the session object itself is not kept.
        /// </summary>
        static SoundManager QuietSound()
        {
            Session.AtMenu();
            SoundManager sound = Session.Find<SoundManager>();
            sound.StopAll();
            return sound;
        }

        [Fact]
        public void CrossFadeMovesVolumeFromTheOldTrackToTheNew()
        {
            SoundManager sound = QuietSound();
            sound.PlayMusic(new AudioClip("Old", 60), 0.8f, true);
            AudioSource old = sound.m_AudioSources.First(a => a.isPlaying);
            sound.FadeMusic(new AudioClip("New", 60), 2f, 0.6f);
            // The new track is expected in whichever of the first two sources is not already
            // playing, and it starts at zero volume.
            AudioSource fresh = sound.m_AudioSources.Take(2).First(a => a != old);
            Assert.Equal(0f, fresh.volume);
            // Thirty frames are half of the 2 s fade, so the old track falls from 0.8 to 0.4 and
            // the new one rises from 0 to 0.3, half of its 0.6 target.
            for (int i = 0; i < 30; i++) Engine.Frame();
            Assert.Equal(0.4f, old.volume, 2);
            Assert.Equal(0.3f, fresh.volume, 2);
            // Thirty-one more frames pass the end of the fade, which stops the old source and
            // leaves the new one at exactly 0.6.
            for (int i = 0; i < 31; i++) Engine.Frame();
            Assert.False(old.isPlaying);
            Assert.Equal(0.6f, fresh.volume, 3);
            Assert.True(sound.IsPlayingMusic());
        }

        [Fact]
        public void FadingOutScalesEachFrameByTheTimeLeftThenStops()
        {
            SoundManager sound = QuietSound();
            AudioSource music = sound.PlayMusic(new AudioClip("Song", 60), 1f, true);
            sound.StopAll(1f);
            // StopAll takes its first step at once, multiplying by 1 - 1/30; the next frame
            // multiplies by 1 - 2/30, so 1.0 becomes about 0.9667 and then about 0.9022.
            float expected = 1f * (1 - 1 / 30f);
            Assert.Equal(expected, music.volume, 4);
            Engine.Frame();
            expected *= 1 - 2 / 30f;
            Assert.Equal(expected, music.volume, 4);
            // Thirty further frames outlast the one-second fade, which stops the source and clears
            // its clip.
            for (int i = 0; i < 30; i++) Engine.Frame();
            Assert.False(music.isPlaying);
            Assert.Null(music.clip);
        }

        [Fact]
        public void NoFadeOrPauseSilencesWhatPlaysAfterIt()
        {
            SoundManager sound = QuietSound();
            sound.PlayMusic(new AudioClip("Old", 60), 1f, true);
            sound.StopMusic(1f);
            AudioSource music = sound.PlayMusic(new AudioClip("New", 60), 1f, true);
            // The old track's pending one-second fade must not touch the track started after it,
            // so forty frames later that track still plays at full volume.
            for (int i = 0; i < 40; i++) Engine.Frame();
            Assert.True(music.isPlaying);
            Assert.Equal(1f, music.volume);

            sound.Activate(false);
            sound.Activate(true);
            sound.PlaySound(new AudioClip("Click", 60), 1f);
            // Toggling activation must leave a new effect, found past the first two sources, still
            // playing.
            AudioSource effect = sound.m_AudioSources.Skip(2).Single(a => a.isPlaying);
            for (int i = 0; i < 40; i++) Engine.Frame();
            Assert.True(effect.isPlaying);

            music = sound.PlayMusic(new AudioClip("Song", 60), 1f, true);
            // Pausing stops the music within thirty frames, and resuming restarts it at once.
            sound.OnPauseGame();
            for (int i = 0; i < 30; i++) Engine.Frame();
            Assert.False(music.isPlaying);
            sound.OnResumeGame();
            Assert.True(music.isPlaying);
        }

        [Fact]
        public void EffectsTakeThePoolInTurnAndToEndSlotsUntilFull()
        {
            SoundManager sound = QuietSound();
            AudioClip click = new AudioClip("Click", 5);
            for (int i = 0; i < 5; i++) sound.PlaySound(click, 0.5f);
            // Five effects fill slots 2 to 5 and wrap once, so the first two sources stay idle and
            // the next slot index is 3.
            Assert.Equal(new[] { false, false, true, true, true, true }, sound.m_AudioSources.Select(a => a.isPlaying));
            Assert.Equal(3, (int)Session.Field(sound, "m_iSoundIndex"));
            sound.PlaySoundWithPitch(click, 0.5f, false, 1.2f);
            // The pitched effect lands in that slot 3.
            Assert.Equal(1.2f, sound.m_AudioSources[3].pitch);
            Assert.NotNull(sound.PlaySoundToEnd(click, 1f, false));
            Assert.NotNull(sound.PlaySoundToEnd(click, 1f, false));
            // The test expects three to-end sources, so the third call gets slot 2 and a fourth
            // gets null and logs that the tracks are full.
            Assert.Same(sound.m_AudioSourcesToEnd[2], sound.PlaySoundToEnd(click, 1f, false));
            Assert.Null(sound.PlaySoundToEnd(click, 1f, false));
            Assert.Contains(Engine.Errors, e => e.Contains("the tracks are full"));
        }
    }
}
