/*
 * Moves a cover value toward a target over a duration, one step per frame through NextFrameCall.
 * Receivers are told when a fade toward dark starts and when the cover reaches 0. A new FadeScreen
 * call retargets a running fade instead of queueing after it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace OBTAVEL.SceneManagement
{
    public interface IFadeCallbackReceiver
    {
        void OnScreenBeganToGetDark();
        void OnScreenBecameFullyVisible();
    }

    public static class ServiceFade
    {
        private static readonly List<IFadeCallbackReceiver> receivers = new List<IFadeCallbackReceiver>();
        private static float target, remaining;
        private static Action onComplete;
        private static bool fading;

        public static float alpha;
        public static bool loadingUIShown;

        public static void FadeScreen(float alpha, float duration, Action onComplete = null)
        {
            target = alpha;
            remaining = duration;
            ServiceFade.onComplete = onComplete;
            if (alpha > ServiceFade.alpha)
                receivers.ForEach(r => r.OnScreenBeganToGetDark());
            // Only one Step chain runs at a time; a call during a fade replaces the target, time
            // and callback, and the earlier callback is dropped.
            if (!fading)
            {
                fading = true;
                NextFrameCall.Add(Step);
            }
        }

        private static void Step()
        {
            // Each step covers deltaTime/remaining of the gap, so the fade is linear: 0 to 1 over
            // 0.5 s moves 1/30 per frame and takes about 30 frames, with the last step snapping to
            // target.
            alpha = remaining <= Time.deltaTime ? target : alpha + (target - alpha) * Time.deltaTime / remaining;
            remaining -= Time.deltaTime;
            if (alpha != target)
            {
                NextFrameCall.Add(Step);
                return;
            }
            fading = false;
            // The callback is read before the receivers run, so a receiver that starts a new fade
            // does not swap out this fade's callback.
            Action done = onComplete;
            if (alpha == 0)
                receivers.ForEach(r => r.OnScreenBecameFullyVisible());
            done?.Invoke();
        }

        public static void AddReceiver(IFadeCallbackReceiver receiver) => receivers.Add(receiver);
        public static void RemoveReceiver<T>() => receivers.RemoveAll(r => r is T);
        public static T FindReceiver<T>() where T : class => receivers.Find(r => r is T) as T;

        public static void ShowLoadingUI() => loadingUIShown = true;
        public static void HideLoadingUI() => loadingUIShown = false;
    }
}
