/*
 * Drives the video feature by stepping frames by hand through Engine.Step. Game.Start fills the
 * shared settings, the audio track list and the fade receivers, and registers builders for the
 * Menu and view scenes, so it must run before Click loads Menu. Main turns its arguments into a
 * VideoHandler and clicks the menu button with it. It then runs frames until the video plays,
 * ends, restarts and is skipped, printing the scene, cover, banner, video, button and sound state
 * after each step. Game's static fields hold the objects that the latest scene build made.
 */
using System;
using System.IO;
using System.Linq;
using OBTAVEL.ADS;
using OBTAVEL.Audio;
using OBTAVEL.SceneManagement;
using OBTAVEL.Video;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

namespace OBTAVEL.Example
{
    // Unity's part: the inspector's settings, the scenes "Menu" and "VideoPlayer", a click and the frames.
    public static class Game
    {
        public static readonly SmallBannerAdLifecycle banner = new SmallBannerAdLifecycle();
        public static PlayVideoButton button;
        public static VideoPlayback playback;

        public static void Start()
        {
            OBTAVELSettings.settings.first_scene_name = "Menu";
            OBTAVELSettings.settings.asset_bundle_storage = true;
            // A bundle index, such as the 0 in "0:intro", counts into this array of folder names.
            OBTAVELSettings.settings.asset_bundles = Directory.GetDirectories(Application.streamingAssetsPath)
                .Select(Path.GetFileName).ToArray();
            AudioControllerBase.tracks.Add(new AudioClip { name = "theme" });
            ServiceFade.AddReceiver(banner);

            SceneManager.scenes["Menu"] = () =>
            {
                GameObject go = new GameObject("Play Video");
                go.AddComponent<Selectable>();
                button = go.AddComponent<PlayVideoButton>();
            };
            SceneManager.scenes[VideoHandler.defaultViewScene] = () =>
            {
                GameObject go = new GameObject("Video Playback");
                // The object stays inactive while its fields are set, so the Awake sent when it
                // turns active already sees the player and both button rects; AddComponent on an
                // active object would send Awake at once.
                go.SetActive(false);
                playback = go.AddComponent<VideoPlayback>();
                playback.player = go.AddComponent<VideoPlayer>();
                playback.skipBtnRect = new GameObject("Skip").AddComponent<RectTransform>();
                playback.skipBtnRect.anchoredPosition = new Vector2(-55, -55);
                playback.skipBtnRect.sizeDelta = new Vector2(100, 100);
                playback.restartBtnRect = new GameObject("Restart").AddComponent<RectTransform>();
                go.SetActive(true);
            };
        }

        public static bool Switched() => SceneLoaderBase.GetTransitionHandler() == null;
        /// <summary>
        /// With no live playback object (never built, or destroyed by a scene load) this falls back
        /// to Switched, so Run(Playing) also stops once a skipped video's switch ends.
        /// </summary>
        public static bool Playing() => playback ? playback.player.isPlaying : Switched();

        // Opens the menu and clicks its button for this video.
        public static void Click(VideoHandler video)
        {
            SceneManager.LoadScene("Menu");
            button.videoInfo = video;
            ((IPointerClickHandler) button).OnPointerClick(new PointerEventData());
            Engine.Step();
        }

        // Runs frames until done, 10 s at most.
        public static int Run(Func<bool> done)
        {
            int frames = 0;
            // done is checked before each frame, so a condition already met returns 0; 600 frames
            // of 1/60 s make the 10 s cap.
            for (; frames < 600 && !done(); frames++)
                Engine.Step();
            return frames;
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            Game.Start();
            VideoHandler video = new VideoHandler("Menu");
            try
            {
                // "2:intro" gives bundle 2 and asset intro. Text with no colon, or "" when there
                // is no argument, is used whole as a file name.
                string[] source = (args.Length > 0 ? args[0] : "").Split(':');
                if (source.Length == 2)
                    video.Video(int.Parse(source[0]), source[1]);
                else
                    video.Video(source[0]);
                if (args.Length > 1)
                    video.Audio(args[1]);
            }
            catch (SystemException e)
            {
                Console.WriteLine(e.Message);
                return 1;
            }
            Game.Click(video);
            Print("Clicked", Game.Playing);
            if (!Game.playback)
                return 0;
            Print("Ended", Ended);
            Game.playback.RestartVideo();
            Print("Restarted", Ended);
            Game.playback.SkipVideo();
            Print("Skipped", Game.Switched);
            return 0;
        }

        /// <summary>
        /// The restart button reaching 150 wide is taken as the sign that playback ended.
        /// </summary>
        private static bool Ended() => Game.playback.restartBtnRect.sizeDelta.x == 150;

        private static void Print(string step, Func<bool> done)
        {
            Game.Run(done);
            VideoPlayback view = Game.playback;
            Console.WriteLine($"{step}: {SceneManager.GetActiveScene().name}, cover {ServiceFade.alpha:0.##}"
                + (ServiceFade.loadingUIShown ? " with loading UI" : "") + (Game.banner.shown ? ", banner" : ", no banner")
                + (view ? $", video {view.player.url ?? view.player.clip.name} {view.player.aspectRatio} audio {view.player.audioOutputMode}"
                    + $", skip {view.skipBtnRect.sizeDelta.x} at {view.skipBtnRect.anchoredPosition.x}, restart {view.restartBtnRect.sizeDelta.x}" : "")
                + string.Concat(AudioControllerBase.GetGroup(1).sources.Where(s => s && s.isPlaying).Select(s => $", {s.clip.name} plays")));
        }
    }
}
