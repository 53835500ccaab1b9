/*
 * Checks the video feature end to end with xUnit. A static constructor calls Game.Start once and
 * sends console output to a log, which each test's constructor clears so that logged errors can be
 * asserted. Play clicks the menu button with a VideoHandler and steps until the player plays or
 * the switch ends, returning null when no playback object remains. The tests read that null as the
 * video being skipped. Dispose lets a video start, skips it and waits for the switch to end, so
 * the next step starts with no switch pending.
 */
using System;
using System.IO;
using System.Linq;
using OBTAVEL.Audio;
using OBTAVEL.Example;
using OBTAVEL.SceneManagement;
using OBTAVEL.Video;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

namespace OBTAVEL.Tests
{
    public class VideoTests : IDisposable
    {
        private static readonly StringWriter log = new StringWriter();
        private static AudioStreamContainer Fx => AudioControllerBase.GetGroup(1);

        /// <summary>
        /// Runs once for the class, so the shared Game state, settings and log carry across tests,
        /// and tests that change them set them back.
        /// </summary>
        static VideoTests()
        {
            Game.Start();
            Console.SetOut(log);
        }

        public VideoTests() => log.GetStringBuilder().Clear();

        public void Dispose()
        {
            Game.Run(Game.Playing);
            if (Game.playback)
                Game.playback.SkipVideo();
            Game.Run(Game.Switched);
        }

        private static string Scene => SceneManager.GetActiveScene().name;
        private static VideoHandler Menu() => new VideoHandler("Menu");
        private static VideoHandler Intro() => Menu().Video("intro.mp4");

        private static VideoPlayer Play(VideoHandler video)
        {
            Game.Click(video);
            Game.Run(Game.Playing);
            return Game.playback ? Game.playback.player : null;
        }

        [Fact]
        public void VideoFromAFileOrSkipped()
        {
            // A file name resolves inside StreamingAssets; a missing file is skipped and its name
            // is logged.
            Assert.Equal(Path.Combine(Application.streamingAssetsPath, "intro.mp4"), Play(Intro()).url);
            Dispose();
            Assert.Null(Play(Menu().Video("missing.mp4")));
            Assert.Contains("missing.mp4", log.ToString());
        }

        [Fact]
        public void VideoFromABundleOrSkipped()
        {
            Assert.Equal("intro", Play(Menu().Video(0, "intro")).clip.name);
            Dispose();
            // An index past the bundle list throws as soon as the handler is set up.
            Assert.Throws<ArgumentOutOfRangeException>(() => Menu().Video(1, "intro"));
            Assert.Equal(1, Program.Main(new[] { "x:0" }));
            // A missing asset, a missing bundle folder and disabled bundle storage each skip the
            // video; the settings are then restored, and their three logs are expected in this
            // order.
            Assert.Null(Play(Menu().Video(0, "lost")));
            OBTAVELSettings.settings.asset_bundles = new[] { "gone" };
            Assert.Null(Play(Menu().Video(0, "intro")));
            OBTAVELSettings.settings.asset_bundle_storage = false;
            Assert.Null(Play(Menu().Video(0, "intro")));
            OBTAVELSettings.settings.asset_bundle_storage = true;
            OBTAVELSettings.settings.asset_bundles = new[] { "videos" };
            Assert.Matches("(?s)Video lost not found.*index 0 not found.*Storage disabled", log.ToString());
        }

        [Fact]
        public void SoundtrackFromTheVideoOrInTheFxGroup()
        {
            Fx.volume = 0.5f;
            Fx.Mute(true);
            VideoPlayer player = Play(Intro().Audio(new AudioClip()).AudioFromVideo().Volume(0.5f));
            // With Fx at 0.5 and muted, audio taken from the video at 0.5 plays muted at 0.5 × 0.5
            // = 0.25 on the player's own track.
            Assert.True(player.directAudioMute && player.directAudioVolume == 0.25f);
            Dispose();
            Fx.Mute(false);
            AudioClip clip = new AudioClip();
            player = Play(Intro().Audio(clip).Volume(0.5f));
            // This is reset before the check because the source keeps the 0.25 computed at start,
            // and other tests share the group.
            Fx.volume = 1;
            AudioSource source = Fx.sources.Last();
            Assert.True(source.clip == clip && source.isPlaying && source.volume == 0.25f);
            Assert.Equal(VideoAudioOutputMode.None, player.audioOutputMode);
        }

        [Fact]
        public void VideoFromAClipWithItsSettings()
        {
            Assert.Throws<ArgumentNullException>(() => new VideoHandler(""));
            VideoClip clip = new VideoClip { name = "clip" };
            VideoHandler video = Menu().Video(clip).Audio("theme");
            Assert.Equal((VideoMode.VideoClip, AudioMode.AudioName), (video.CurrentVideoMode(), video.CurrentAudioMode()));
            // Handlers that differ only in their scene name hash alike.
            Assert.Equal(video.GetHashCode(), new VideoHandler("x").Video(clip).Audio("theme").GetHashCode());
            SceneManager.scenes["Cinema"] = SceneManager.scenes[VideoHandler.defaultViewScene];
            VideoPlayer player = Play(video.ViewScene("Cinema").AspectRatio(VideoAspectRatio.Stretch));
            Assert.True(player.clip == clip && player.aspectRatio == VideoAspectRatio.Stretch && Scene == "Cinema");
        }

        [Fact]
        public void ButtonOpensTheViewSceneThatPlaysWhenPrepared()
        {
            Game.Click(Intro());
            Assert.True(ServiceFade.loadingUIShown);
            Menu().Video(new VideoClip()).Play();
            Assert.Contains("not allowed", log.ToString());
            // The fade to dark over 0.5 s takes about 30 frames before the view scene loads.
            Assert.InRange(Game.Run(() => Scene == VideoHandler.defaultViewScene), 29, 31);
            Engine.Step();
            Engine.Step();
            // Two frames after the load, the cover is still full and the loading UI up, yet no
            // transition is pending.
            Assert.True(ServiceFade.alpha == 1 && ServiceFade.loadingUIShown && Game.Switched());
            Game.Run(Game.Playing);
            Assert.False(ServiceFade.loadingUIShown || Game.banner.shown || Game.playback.player.url == null);
            Assert.InRange(Game.Run(() => ServiceFade.alpha == 0), 29, 31);
            Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
            Dispose();
            Game.button.GetComponent<Selectable>().interactable = false;
            ((IPointerClickHandler) Game.button).OnPointerClick(null);
            Engine.Step();
            Assert.True(Game.Switched());
        }

        [Fact]
        public void EndRestartAndSkip()
        {
            // The handler is built with the view scene's own name, yet the skip is still expected
            // to end in Menu with a log line.
            VideoPlayer player = Play(new VideoHandler(VideoHandler.defaultViewScene).VideoStreamingAssets("intro.mp4").Audio("theme"));
            AudioSource track = Fx.sources.Last();
            RectTransform skip = Game.playback.skipBtnRect, restart = Game.playback.restartBtnRect;
            Game.Run(() => restart.sizeDelta.x == 150);
            // When the video ends, the skip button grows to 150 and moves from -55 to -80, and the
            // restart button reaches 150.
            Assert.Equal((new Vector2(150, 150), new Vector2(-80, -80)), (skip.sizeDelta, skip.anchoredPosition));
            Game.playback.RestartVideo();
            // Restarting replays the video and starts a fresh track source while the old one stays
            // stopped.
            Assert.True(player.isPlaying && !track.isPlaying && Fx.sources.Last().isPlaying);
            Game.Run(() => restart.sizeDelta == Vector2.zero);
            Assert.Equal((new Vector2(100, 100), new Vector2(-55, -55)), (skip.sizeDelta, skip.anchoredPosition));
            // Group 2 stays muted during playback; skipping unmutes it, stops the video and the
            // track and lets the screen sleep again.
            Assert.True(AudioControllerBase.GetGroup(2).IsMuted());
            Game.playback.SkipVideo();
            Assert.False(player.isPlaying || Fx.sources.Last().isPlaying || AudioControllerBase.GetGroup(2).IsMuted());
            Assert.NotEqual(SleepTimeout.NeverSleep, Screen.sleepTimeout);
            Game.Run(() => Scene == "Menu" && Game.Switched());
            Assert.Contains("Info of Video are not found", log.ToString());
            Assert.True(Game.banner.shown && Scene == "Menu");
            Assert.NotNull(Play(Intro()));
        }
    }
}
