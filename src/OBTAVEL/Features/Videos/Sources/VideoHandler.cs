using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Video;
using OBTAVEL.SceneManagement;

namespace OBTAVEL.Video
{
    [Serializable]
    public enum VideoMode
    {
        /// <summary>Using video clip</summary>
        VideoClip,
        /// <summary>Using path to video file</summary>
        LocalPath,
        /// <summary>Using Asset Bundle with video</summary>
        AssetBundle
    }

    [Serializable]
    public enum AudioMode
    {
        /// <summary>Using audio track from video</summary>
        FromVideo,
        /// <summary>Use FX track for audio playback from OBTAVEL.Audio module</summary>
        AudioName,
        /// <summary>Use custom audio clip</summary>
        AudioClip
    }

    [Serializable]
    public class VideoHandler
    {
        internal const string log_prefix = "VideoHandler: ";
        public const string defaultViewScene = "VideoPlayer";
        internal static VideoHandler nextVideo;

        [SerializeField] internal VideoMode videoMode = VideoMode.LocalPath;
        public VideoClip videoClip;
        public string videoSource;
        [BundleIndex] public int bundleIndex;
        public VideoAspectRatio aspectRatio = VideoAspectRatio.FitHorizontally;
        public float volume = 1f;
        [SceneName] public string viewScene = defaultViewScene;

        [SerializeField] internal AudioMode audioMode;
        public AudioClip audioClip;
        public string audioName;

        [SceneName] public string nextScene;
        
        private VideoHandler() { }

        /// <summary>This constructor prepare Video Handler that will play video.</summary>
        public VideoHandler(string nextScene)
        {
            if (string.IsNullOrEmpty(nextScene)) throw new ArgumentNullException(nameof(nextScene));
            this.nextScene = nextScene;
        }

        /// <summary>Specify that the source of video will be a VideoClip.</summary>
        public VideoHandler Video(VideoClip clip)
        {
#if UNITY_IOS && !UNITY_EDITOR
				Debug.LogWarning($"{log_prefix}Unity iOS does not support direct VideoClip playback, so this will be treated as a path to the file.");
				return Video(clip.originalPath);
#else
            if (!clip) throw new ArgumentNullException(nameof(clip));
            videoClip = clip;
            videoMode = VideoMode.VideoClip;
            return this;
#endif
        }

        /// <summary>Specify that the source of video will be a path to the video file.</summary>
        public VideoHandler Video(string path)
        {
#if UNITY_IOS && !UNITY_EDITOR
				Debug.LogWarning($"{log_prefix}Unity iOS does not support direct streaming content from the StreamingAssets folder, so this will be treated as a asset bundle name.");
				return Video(0, path);
#else
            if (string.IsNullOrEmpty(path)) throw new ArgumentNullException(nameof(path));
            videoSource = path;
            videoMode = VideoMode.LocalPath;
            return this;
#endif
        }

        /// <summary>Specify that the source of video will be a query for embedded Asset bundle into game.</summary>
        /// <param name="bundleIndex">Index of your asset bundle.</param>
        /// <param name="videoName">Video name without any folder paths or file extension.</param>
        public VideoHandler Video(int bundleIndex, string videoName)
        {
#if UNITY_WEBGL && !UNITY_EDITOR
				Debug.LogWarning($"{log_prefix}WEBGL platform does not support streaming asset bundles, so this will be treated as a local streaming asset.");
				return VideoStreamingAssets(videoName);
#else
            if (string.IsNullOrEmpty(videoName)) throw new ArgumentNullException(nameof(videoName));
            int count = (int) GetBundlesManagerType()
                .GetMethod("CountBundles", BindingFlags.Public | BindingFlags.Static)
                .Invoke(null, null);
            if (bundleIndex < 0 || bundleIndex >= count)
                throw new ArgumentOutOfRangeException(nameof(bundleIndex), "Not found bundle with index " + bundleIndex);

            this.bundleIndex = bundleIndex;
            videoSource = videoName;
            videoMode = VideoMode.AssetBundle;
            return this;
#endif
        }

        /// <summary>Specify that the source of video will be a query for embedded streaming asset.</summary>
        /// <param name="videoName">Video name without any folder paths.</param>
        public VideoHandler VideoStreamingAssets(string videoName)
        {
            if (string.IsNullOrEmpty(videoName)) throw new ArgumentNullException(nameof(videoName));
            videoSource = Path.Combine(Application.streamingAssetsPath, videoName);
            videoMode = VideoMode.LocalPath;
            return this;
        }

        /// <summary>Set scene name that will display playback of the video during playing.</summary>
        /// <remarks>By default will use a scene with name: "VideoPlayer".</remarks>
        public VideoHandler ViewScene(string scene)
        {
            this.viewScene = scene;
            return this;
        }

        /// <summary>Specify that the soundtrack will be a Audio Clip.</summary>
        public VideoHandler Audio(AudioClip clip)
        {
            audioClip = clip;
            audioMode = AudioMode.AudioClip;
            return this;
        }

        /// <summary>Specify that the soundtrack will be a predefined audio track through Audio module.</summary>
        /// <remarks>Will use FX group for playing.</remarks>
        public VideoHandler Audio(string name)
        {
            audioClip = null;
            audioName = name;
            audioMode = AudioMode.AudioName;
            return this;
        }

        /// <summary>Specify that the soundtrack will be obtained from the video itself.</summary>
        public VideoHandler AudioFromVideo()
        {
            audioClip = null;
            audioName = null;
            audioMode = AudioMode.FromVideo;
            return this;
        }

        /// <summary>Specify video source scaling option.</summary>
        public VideoHandler AspectRatio(VideoAspectRatio aspectRatio)
        {
            this.aspectRatio = aspectRatio;
            return this;
        }

        /// <summary>Specify volume for audio track playback.</summary>
        public VideoHandler Volume(float volume)
        {
            this.volume = volume;
            return this;
        }

        /// <summary>Complete preparing to play a video by loading view scene. After loading complete - will start video player.</summary>
        public VideoHandler Play()
        {
            if (nextVideo == null)
            {
                nextVideo = this;
                NextFrameCall.Add(LoadViewScene);
            }
            else
            {
                Debug.LogWarning($"{log_prefix}A new video is not allowed to run until the previous one is completed.");
            }
            return this;
        }

        /// <summary>Return current method that used for playback the audio track. </summary>
        public AudioMode CurrentAudioMode() => audioMode;
        /// <summary>Return current method that used for playback the video source. </summary>
        public VideoMode CurrentVideoMode() => videoMode;

        public override int GetHashCode()
        {
            int hash = -1288738781;
            if (videoMode == VideoMode.VideoClip)
                hash = hash * -1521134295 + (videoClip ? videoClip.name.GetHashCode() : 0);
            else
                hash = hash * -1521134295 + (videoSource != null ? videoSource.GetHashCode() : 0);

            if (audioMode == AudioMode.AudioClip)
                hash = hash * -1521134295 + (audioClip ? audioClip.name.GetHashCode() : 0);
            else if (audioMode == AudioMode.AudioName)
                hash = hash * -1521134295 + (audioName != null ? audioName.GetHashCode() : 0);

            return hash;
        }

        private void LoadViewScene()
        {
            if (nextVideo.videoMode == VideoMode.AssetBundle)
            {
                if (EditorOBTAVELSettings.AllowedAssetBundles())
                {
                    try
                    {
                        Action<AssetBundle> onBundleReady = OnBundleReady;
                        GetBundlesManagerType()
                            .GetMethod("LoadForNextScene", BindingFlags.Public | BindingFlags.Static)
                            .Invoke(null, new object[] { bundleIndex, onBundleReady });
                    }
                    catch (Exception e)
                    {
                        Utils.LogException(e, "Play video skipped.");
                        nextVideo = null;
                        return;
                    }
                }
                else
                {
                    Debug.LogError($"{log_prefix}Play video skipped because Asset Bundle Storage disabled in OBTAVEL Settings.");
                    nextVideo = null;
                    return;
                }
            }

            SceneLoaderBase.SwitchToScene(viewScene);
        }

        private void OnBundleReady(AssetBundle bundle)
        {
            if (!bundle)
                Debug.LogError("LoadAssetAsync: AssetBundle with index " + bundleIndex + " not found.");
            else
                bundle.LoadAssetAsync<VideoClip>(videoSource)
                    .OnComplete(OnVideoLoadedFromBundle)
                    .LoadForNextScene();
        }

        private void OnVideoLoadedFromBundle(AsyncOperation operation)
        {
            UnityEngine.Object raw = ((AssetBundleRequest) operation).asset;
            if (raw)
                this.videoClip = (VideoClip)raw;
            else
                Debug.LogError(log_prefix + "Video " + videoSource + " not found in AssetBundle.");
        }

        private Type GetBundlesManagerType() => AppDomain.CurrentDomain
            .Load("OBTAVEL.AssetBundles").GetType("OBTAVEL.AssetBundles.BundlesManager");
    }
}
