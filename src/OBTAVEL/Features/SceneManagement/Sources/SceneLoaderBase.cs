/*
 * Switches scenes behind a fade. SwitchToScene makes a new TransitionHandler current, shows the
 * loading UI and fades to dark; Load then waits frame by frame until every operation registered
 * through LoadForNextScene is done, loads the scene and fades back in. When that fade completes,
 * the current handler is cleared, so a null GetTransitionHandler means no switch is under way.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace OBTAVEL.SceneManagement
{
    public static class SceneLoaderBase
    {
        private static readonly List<AsyncOperation> operations = new List<AsyncOperation>();
        internal static TransitionHandler transition;

        public static TransitionHandler GetTransitionHandler() => transition;

        public static void SwitchToScene(string name)
        {
            // Replacing the current handler makes an earlier switch stale: its pending Load sees
            // that it is no longer current and returns.
            TransitionHandler handler = transition = new TransitionHandler();
            ServiceFade.ShowLoadingUI();
            ServiceFade.FadeScreen(1, 0.5f, () => Load(handler, name));
        }

        private static void Load(TransitionHandler handler, string name)
        {
            if (transition != handler)
                return;
            if (operations.Exists(operation => !operation.isDone))
            {
                NextFrameCall.Add(() => Load(handler, name));
                return;
            }
            operations.Clear();
            SceneManager.LoadScene(name);
            // Loading runs the new scene's setup, which may start another switch; this one then
            // leaves the loading UI and the fade to it.
            if (transition != handler)
                return;
            ServiceFade.HideLoadingUI();
            ServiceFade.FadeScreen(0, handler.fadeOutDuration, handler.Complete);
        }

        public static void LoadForNextScene(this AsyncOperation operation) => operations.Add(operation);

        public static AsyncOperation OnComplete(this AsyncOperation operation, Action<AsyncOperation> action)
        {
            operation.completed += action;
            return operation;
        }
    }

    public class TransitionHandler
    {
        internal float fadeOutDuration = 0.5f;

        public TransitionHandler FadeOutDuration(float seconds)
        {
            fadeOutDuration = seconds;
            return this;
        }

        public void Complete()
        {
            // A stale handler's fade completing leaves a newer switch's handler in place.
            if (SceneLoaderBase.transition == this)
                SceneLoaderBase.transition = null;
        }
    }

    public class NextFrameCall : MonoBehaviour
    {
        private static NextFrameCall instance;
        private static List<Action> actions = new List<Action>();

        public static void Add(Action action)
        {
            if (!instance)
            {
                instance = new GameObject("[NextFrameCall]").AddComponent<NextFrameCall>();
                // Kept across scene loads, so queued actions survive the switch they drive.
                DontDestroyOnLoad(instance.gameObject);
            }
            actions.Add(action);
        }

        private void Update()
        {
            List<Action> now = actions;
            // The list is swapped before running, so actions added during this Update, such as
            // Load and fade steps queueing themselves again, wait for the next frame.
            actions = new List<Action>();
            now.ForEach(action => action());
        }
    }

    public class SceneNameAttribute : PropertyAttribute { }
}
