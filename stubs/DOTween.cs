// A small working replacement for DOTween: a tween runs on its target's GameObject, a linear step each frame.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public class Tween : MonoBehaviour
    {
        internal Action<float> step;
        internal float duration, elapsed;

        private void Update()
        {
            elapsed += Time.deltaTime;
            step(elapsed / duration);
            if (elapsed >= duration)
                gameObject.components.Remove(this);
        }
    }

    public class Sequence : Tween
    {
        /// <summary>
        /// Join ignores its tween, unlike DOTween, which adds it to the sequence to play alongside;
        /// each tween here still runs by itself.
        /// </summary>
        public Sequence Join(Tween tween) => this;
    }

    public static class DOTween
    {
        public static Sequence Sequence() => new Sequence();
    }

    public static class ShortcutExtensions
    {
        private static Tween To(Component target, Vector2 start, Vector2 end, float duration, Action<Vector2> setter)
        {
            Tween tween = target.gameObject.AddComponent<Tween>();
            tween.duration = duration;
            tween.step = t => setter(t < 1 ? new Vector2(start.x + (end.x - start.x) * t, start.y + (end.y - start.y) * t) : end);
            return tween;
        }

        public static Tween DOAnchorPos(this RectTransform target, Vector2 end, float duration) =>
            To(target, target.anchoredPosition, end, duration, v => target.anchoredPosition = v);

        public static Tween DOSizeDelta(this RectTransform target, Vector2 end, float duration) =>
            To(target, target.sizeDelta, end, duration, v => target.sizeDelta = v);
    }
}
