/*
 * Plays the video described by the static VideoHandler.nextVideo inside the view scene. Awake
 * reads that handler, sets the player's source and audio route, stops the screen from sleeping,
 * mutes audio group 2, registers for fade callbacks and starts Prepare. The player's events then
 * drive everything else: PrepareCompleted fades in and plays, ErrorReceived skips, and reaching
 * the end of the clip enlarges the buttons. SkipVideo undoes the Awake changes, loads nextScene
 * and clears nextVideo so that VideoHandler.Play can accept another video.
 */
using OBTAVEL.ADS;
using OBTAVEL.ADS.Core;
using OBTAVEL.Audio;
using DG.Tweening;
using OBTAVEL.SceneManagement;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace OBTAVEL.Video
{
    [DisallowMultipleComponent]
    [AddComponentMenu("Video/Video Playback")]
    public partial class VideoPlayback : MonoBehaviour, IFadeCallbackReceiver
    {
        private const float middleSize = 150, normalSize = 100;
        
        public VideoPlayer player;
        public RectTransform skipBtnRect;
        public RectTransform restartBtnRect;

        /// <summary>
        /// Stays null in FromVideo mode, which is why SkipVideo calls Stop through a null check.
        /// </summary>
        private AudioHandler audioInfo;
        /// <summary>
        /// Holds the value that Awake replaces with NeverSleep, so SkipVideo can put it back.
        /// </summary>
        private int lastSleepTimeout;

        private void Awake()
        {
            VideoHandler info = VideoHandler.nextVideo;
            // A null handler means the scene was opened without VideoHandler.Play, so the first
            // scene is loaded and no player events are subscribed.
            if (info == null)
            {
                Debug.LogError("Info of Video are not found. This Scene must be loaded by VideoPlayback logic.");
                SceneLoaderBase.SwitchToScene(OBTAVELSettings.settings.first_scene_name);
                return;
            }
            
            switch (info.videoMode)
            {
                case VideoMode.VideoClip:
                // In AssetBundle mode videoClip was filled in by the handler's bundle callback
                // before this scene loaded.
                case VideoMode.AssetBundle:
                    player.source = VideoSource.VideoClip;
                    player.clip = info.videoClip;
                    break;
                case VideoMode.LocalPath:
                    player.source = VideoSource.Url;
                    // Paths that are rooted or already start with streamingAssetsPath are used
                    // unchanged, so they are not combined twice. Only relative names such as
                    // "intro.mp4" get the streamingAssetsPath prefix.
                    if (Path.IsPathRooted(info.videoSource) || info.videoSource.StartsWith(Application.streamingAssetsPath))
                    {
                        player.url = info.videoSource;
                    }
                    else
                    {
                        player.url = Path.Combine(Application.streamingAssetsPath, info.videoSource);
                    }
                    break;
            }
            player.aspectRatio = info.aspectRatio;

            switch (info.audioMode)
            {
                case AudioMode.FromVideo:
                    player.audioOutputMode = VideoAudioOutputMode.Direct;
                    // Track 0 takes group 1's mute state, and its volume is the group multiplier
                    // scaled by the handler volume. For example, 0.5 × 0.8 gives 0.4.
                    AudioStreamContainer groupObj = AudioControllerBase.GetGroup(1);
                    player.SetDirectAudioMute(0, groupObj.IsMuted());
                    player.SetDirectAudioVolume(0, groupObj.VolumeMultiplierForStreams() * info.volume);
                    break;
                case AudioMode.AudioClip:
                    CreateAudio(AudioControllerBase.Play(info.audioClip));
                    break;
                case AudioMode.AudioName:
                    CreateAudio(AudioControllerBase.Play(info.audioName));
                    break;
            }

            lastSleepTimeout = Screen.sleepTimeout;
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            ServiceFade.FindReceiver<SmallBannerAdLifecycle>()?.OverrideSettings(false, AdPosition.BottomBanner, null);
            if (SceneLoaderBase.GetTransitionHandler() != null)
                SceneLoaderBase.GetTransitionHandler().FadeOutDuration(0);
            // While registered, this object receives OnScreenBecameFullyVisible. PrepareCompleted
            // or ErrorReceived removes it.
            ServiceFade.AddReceiver(this);
            AudioControllerBase.GetGroup(2).Mute(true);
            
            player.errorReceived += ErrorReceived;
            player.prepareCompleted += PrepareCompleted;
            player.loopPointReached += OnVideoComplited;
            // Preparation runs asynchronously and ends in either PrepareCompleted or
            // ErrorReceived.
            player.Prepare();
        }

        private void PrepareCompleted(VideoPlayer source)
        {
            player.prepareCompleted -= PrepareCompleted;
            ServiceFade.RemoveReceiver<VideoPlayback>();
            ServiceFade.HideLoadingUI();
            ServiceFade.FadeScreen(0, 0.5f);
            player.Play();
        }

        private void ErrorReceived(VideoPlayer source, string message)
        {
            TransitionHandler handler = SceneLoaderBase.GetTransitionHandler();
            if (handler != null)
                handler.Complete();
            // Unsubscribing here stops a late prepare event from playing a video that is already
            // being skipped.
            player.prepareCompleted -= PrepareCompleted;
            ServiceFade.RemoveReceiver<VideoPlayback>();
            Debug.LogError("Video playback skipped with error: " + message);
            SkipVideo();
        }

        private void CreateAudio(AudioHandler handler)
        {
            // The separate audio track waits for the player's started event so it begins together
            // with the picture. The video's own sound is switched off.
            audioInfo = handler.Group(1).Volume(VideoHandler.nextVideo.volume);
            player.started += PlayAudioTrack;
            player.audioOutputMode = VideoAudioOutputMode.None;
        }

        private void OnVideoComplited(VideoPlayer source)
        {
            // Anchors the button so its edge sits 5 units from the corner. With a size of 150 the
            // offset is -(75 + 5) = -80.
            float posFix = -(middleSize / 2 + 5);
            DOTween.Sequence()
                .Join(skipBtnRect.DOAnchorPos(new Vector2(posFix, posFix), 0.5f))
                .Join(skipBtnRect.DOSizeDelta(new Vector2(middleSize, middleSize), 0.5f))
                .Join(restartBtnRect.DOSizeDelta(new Vector2(middleSize, middleSize), 0.5f));
        }

        public void RestartVideo()
        {
            // Returns the button to normal size, where the offset is -(50 + 5) = -55. The restart
            // button shrinks to zero.
            float posFix = -(normalSize / 2 + 5);
            DOTween.Sequence()
                .Join(skipBtnRect.DOAnchorPos(new Vector2(posFix, posFix), 0.5f))
                .Join(skipBtnRect.DOSizeDelta(new Vector2(normalSize, normalSize), 0.5f))
                .Join(restartBtnRect.DOSizeDelta(Vector2.zero, 0.5f));

            // Stops the separate track by clip name or audio name before the video plays again.
            if (VideoHandler.nextVideo.audioMode == AudioMode.AudioClip)
                AudioControllerBase.StopSound(VideoHandler.nextVideo.audioClip.name);
            else if (VideoHandler.nextVideo.audioMode == AudioMode.AudioName)
                AudioControllerBase.StopSound(VideoHandler.nextVideo.audioName);
                
            player.Play();
        }

        public void SkipVideo()
        {
            player.Stop();
            audioInfo?.Stop();
            AudioControllerBase.GetGroup(2).Mute(false);
            Screen.sleepTimeout = lastSleepTimeout;
            // nextScene must be read before nextVideo is cleared on the next line.
            SceneLoaderBase.SwitchToScene(VideoHandler.nextVideo.nextScene);
            VideoHandler.nextVideo = null;
        }

        private void PlayAudioTrack(VideoPlayer source)
        {
            audioInfo.Start();
        }

        #region SCREEN_COVER_DELEGATES
        void IFadeCallbackReceiver.OnScreenBeganToGetDark() { }
        void IFadeCallbackReceiver.OnScreenBecameFullyVisible()
        {
            // Once the screen is fully visible, this fade shows the loading UI while the player is
            // still preparing.
            ServiceFade.FadeScreen(1, 0, ServiceFade.ShowLoadingUI);
        }
        #endregion
    }
}
