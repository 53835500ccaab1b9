// A plain stand-in for the Unity engine, with what the project calls: it shows and decodes nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        public static implicit operator bool(Object o) => o != null && !o.destroyed;

        /// <summary>
        /// Only a GameObject passes this cast and a component throws, unlike Unity, which also
        /// keeps the object a component belongs to.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) => ((GameObject) target).kept = true;
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool kept, active = true;

        public GameObject(string name)
        {
            this.name = name;
            all.Add(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            if (active)
                component.Send("Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value)
        {
            // Awake is sent again on each reactivation here, while Unity calls a component's Awake
            // only once.
            if (value && !active)
                components.ForEach(c => c.Send("Awake"));
            active = value;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal void Send(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
    }

    public class Behaviour : Component { }
    public class MonoBehaviour : Behaviour { }

    public class RectTransform : Component
    {
        public Vector2 anchoredPosition, sizeDelta;
    }

    public record struct Vector2(float x, float y)
    {
        public static Vector2 zero => default;
    }

    // The stand-in's own.
    public static class Engine
    {
        public static void Step()
        {
            AsyncOperation[] due = AsyncOperation.pending.ToArray();
            AsyncOperation.pending.Clear();
            foreach (AsyncOperation operation in due)
                operation.Complete();
            foreach (GameObject go in GameObject.all.ToArray())
                foreach (Component component in go.components.ToArray())
                    if (go.active && component)
                        component.Send("Update");
        }
    }

    public static class Time
    {
        /// <summary>
        /// A fixed 1/60 s for every Engine.Step, unlike Unity's measured frame time.
        /// </summary>
        public static float deltaTime => 1f / 60;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Screen
    {
        public static int sleepTimeout;
    }

    public static class Application
    {
        public static string streamingAssetsPath => Path.GetFullPath("StreamingAssets");
    }

    public static class Debug
    {
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.WriteLine(exception);
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public bool mute, isPlaying;

        /// <summary>
        /// Playing never ends by itself here, while Unity's source stops at the clip's end unless
        /// it loops.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class AsyncOperation
    {
        internal static readonly List<AsyncOperation> pending = new List<AsyncOperation>();
        public bool isDone { get; private set; }
        public event Action<AsyncOperation> completed;

        internal AsyncOperation() => pending.Add(this);

        internal void Complete()
        {
            isDone = true;
            completed?.Invoke(this);
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle;
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset;
    }

    // A bundle is a folder here, and its assets are its files.
    public class AssetBundle : Object
    {
        private string folder;

        public static AssetBundleCreateRequest LoadFromFileAsync(string path) => new AssetBundleCreateRequest
        {
            assetBundle = Directory.Exists(path) ? new AssetBundle { folder = path } : null
        };

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object, new() => new AssetBundleRequest
        {
            asset = Directory.GetFiles(folder, name + ".*").Length > 0 ? new T { name = name } : null
        };
    }

    public class SerializeField : Attribute { }
    public class PropertyAttribute : Attribute { }
    public class DisallowMultipleComponent : Attribute { }

    public class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }
}

namespace UnityEngine.SceneManagement
{
    public record struct Scene(string name, int handle);

    public static class SceneManager
    {
        public static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static Scene active;

        public static Scene GetActiveScene() => active;

        /// <summary>
        /// The old objects go and the new scene is built at once, while Unity completes a
        /// single-mode load in the next frame; a name with no registered builder throws here.
        /// </summary>
        public static void LoadScene(string name)
        {
            foreach (GameObject go in GameObject.all.FindAll(go => !go.kept))
            {
                GameObject.all.Remove(go);
                go.components.ForEach(c => c.destroyed = true);
            }
            active = new Scene(name, active.handle + 1);
            scenes[name]();
        }
    }
}

namespace UnityEngine.UI
{
    public class Selectable : Behaviour
    {
        public bool interactable = true;
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}

namespace UnityEngine.Video
{
    public class VideoClip : Object { }

    public enum VideoSource { VideoClip, Url }
    public enum VideoAspectRatio { FitHorizontally, Stretch }
    public enum VideoAudioOutputMode { None, Direct }

    public class VideoPlayer : Behaviour
    {
        public VideoSource source;
        public VideoClip clip;
        public string url;
        public VideoAspectRatio aspectRatio;
        public VideoAudioOutputMode audioOutputMode;
        public event Action<VideoPlayer> prepareCompleted, started, loopPointReached;
        public event Action<VideoPlayer, string> errorReceived;
        public bool directAudioMute;
        public float directAudioVolume;
        public bool isPlaying => frame >= 0;
        private int preparing = -1, frame = -1;

        /// <summary>
        /// The track argument is ignored: one mute and one volume value serve every track, where
        /// Unity keeps them per track.
        /// </summary>
        public void SetDirectAudioMute(ushort track, bool mute) => directAudioMute = mute;
        public void SetDirectAudioVolume(ushort track, float volume) => directAudioVolume = volume;
        public void Prepare() => preparing = 0;
        public void Stop() => frame = -1;

        public void Play()
        {
            frame = 0;
            started?.Invoke(this);
        }

        /// <summary>
        /// Playback always ends after 60 updates and preparation after 6, whatever the media,
        /// unlike Unity, where both depend on the media.
        /// </summary>
        private void Update()
        {
            if (frame >= 0 && ++frame == 60)
            {
                frame = -1;
                loopPointReached?.Invoke(this);
            }
            if (preparing >= 0 && ++preparing == 6)
            {
                preparing = -1;
                if (source == VideoSource.Url ? File.Exists(url) : clip)
                    prepareCompleted?.Invoke(this);
                else
                    errorReceived?.Invoke(this, "Can't open " + url);
            }
        }
    }
}
