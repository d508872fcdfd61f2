// Stand-in for the DOTween plugin (not available here): tweens move their values over the frames
// of the engine loop in scaled time and call OnComplete at the end.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease { Linear, OutQuad, OutExpo, OutBack }

    public class Tweener
    {
        internal object target;
        readonly Func<float, bool> apply;
        internal Action reverse;
        float duration, delay, elapsed;
        bool started, finished;
        /// <summary>
        /// Tweens start Linear here, while the plugin's default ease is OutQuad.
        /// </summary>
        Ease ease = Ease.Linear;
        Action onComplete;
        static readonly List<Tweener> live = new List<Tweener>();

        internal Tweener(object target, float duration, Func<float, bool> apply)
        {
            this.target = target;
            this.duration = duration;
            this.apply = apply;
            live.Add(this);
            Tweens.running.Add(Step);
        }

        public Tweener From() { reverse?.Invoke(); return this; }
        public Tweener SetEase(Ease ease) { this.ease = ease; return this; }
        public Tweener SetDelay(float delay) { this.delay = delay; return this; }
        public Tweener OnComplete(Action action) { onComplete = action; return this; }

        static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.OutQuad: return 1f - (1f - t) * (1f - t);
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
                case Ease.OutBack: { const float s = 1.70158f; float u = t - 1f; return 1f + u * u * ((s + 1f) * u + s); }
                default: return t;
            }
        }

        bool Step()
        {
            if (finished)
                return false;
            if (target is UnityEngine.Object o && !o)
            {
                finished = true;
                return false;
            }
            elapsed += Time.deltaTime;
            if (elapsed < delay)
                return true;
            started = true;
            float t = duration <= 0f ? 1f : Mathf.Clamp01((elapsed - delay) / duration);
            apply(Evaluate(ease, t));
            if (t >= 1f)
                Finish(true);
            return !finished;
        }

        void Finish(bool callback)
        {
            finished = true;
            live.Remove(this);
            if (callback)
                onComplete?.Invoke();
        }

        // Jumps every tween of the target to its end.
        internal static int Complete(object target, bool withCallbacks = true)
        {
            int count = 0;
            foreach (var t in live.ToArray())
            {
                if (!ReferenceEquals(t.target, target) || t.finished)
                    continue;
                t.apply(1f);
                t.Finish(withCallbacks);
                count++;
            }
            return count;
        }
    }

    public static class ShortcutExtensions
    {
        static Tweener Vector(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration)
        {
            // The start value is read when the tween is created, while the plugin reads it when
            // the tween starts, after any delay.
            Vector3 from = get();
            Vector3 to = end;
            var tween = new Tweener(target, duration, t => { set(from + (to - from) * t); return true; });
            tween.reverse = () => { to = from; from = end; set(end); };
            return tween;
        }

        static Tweener Color(object target, Func<Color> get, Action<Color> set, Color end, float duration)
        {
            Color from = get();
            Color to = end;
            var tween = new Tweener(target, duration, t => { set(UnityEngine.Color.Lerp(from, to, t)); return true; });
            tween.reverse = () => { to = from; from = end; set(end); };
            return tween;
        }

        /// <summary>
        /// snapping is ignored here and in the methods below. In the plugin, true rounds the
        /// tweened values to whole numbers.
        /// </summary>
        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) { return Vector(t, () => t.position, v => t.position = v, endValue, duration); }
        /// <summary>
        /// Here and in DOLocalMoveX, DOLocalMoveY and DOFade, the other components read now are
        /// written back every frame. The plugin changes only the named component.
        /// </summary>
        public static Tweener DOMoveY(this Transform t, float endValue, float duration, bool snapping = false) { Vector3 p = t.position; return Vector(t, () => t.position, v => t.position = v, new Vector3(p.x, endValue, p.z), duration); }
        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) { return Vector(t, () => t.localPosition, v => t.localPosition = v, endValue, duration); }
        public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration, bool snapping = false) { Vector3 p = t.localPosition; return Vector(t, () => t.localPosition, v => t.localPosition = v, new Vector3(endValue, p.y, p.z), duration); }
        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration, bool snapping = false) { Vector3 p = t.localPosition; return Vector(t, () => t.localPosition, v => t.localPosition = v, new Vector3(p.x, endValue, p.z), duration); }
        /// <summary>
        /// Euler angles are lerped one component at a time, so a turn from 350 to 10 goes 340
        /// degrees the long way. The plugin's default rotate mode takes the shortest way.
        /// </summary>
        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration) { return Vector(t, () => t.eulerAngles, v => t.eulerAngles = v, endValue, duration); }
        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) { return Vector(t, () => t.localScale, v => t.localScale = v, endValue, duration); }
        public static Tweener DOScale(this Transform t, float endValue, float duration) { return t.DOScale(Vector3.one * endValue, duration); }
        public static Tweener DOAnchorPos(this RectTransform t, Vector2 endValue, float duration, bool snapping = false) { return Vector(t, () => t.anchoredPosition, v => t.anchoredPosition = v, endValue, duration); }
        public static Tweener DOColor(this Material m, Color endValue, float duration) { return Color(m, () => m.color, c => m.color = c, endValue, duration); }
        public static Tweener DOFade(this Material m, float endValue, float duration) { Color c = m.color; return Color(m, () => m.color, v => m.color = v, new Color(c.r, c.g, c.b, endValue), duration); }

        // Shakes about the start position, weakening over the time, and ends where it began. A
        // missing target moves nothing, as the plugin's safe mode only drops such a tween.
        public static Tweener DOShakePosition(this Transform t, float duration, float strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            Vector3 origin = t != null ? t.localPosition : Vector3.zero;
            return new Tweener(t, duration, k =>
            {
                if (t != null)
                    t.localPosition = k >= 1f ? origin : origin + UnityEngine.Random.insideUnitSphere * strength * (fadeOut ? 1f - k : 1f);
                return true;
            });
        }

        public static int DOComplete(this Transform t, bool withCallbacks = false) { return Tweener.Complete(t, withCallbacks); }
        public static int DOComplete(this Material m, bool withCallbacks = false) { return Tweener.Complete(m, withCallbacks); }
    }
}
