// Stand-in for DOTween: the tweens the game calls, linear on game time, killed with their target.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public class Tweener
    {
        internal static readonly List<Tweener> all = new List<Tweener>();
        internal readonly Component target;
        internal float delay;
        internal bool killed;
        readonly float duration;
        readonly Action begin;
        readonly Action<float> apply;
        float elapsed;
        bool begun;

        internal Tweener(Component target, float duration, Action begin, Action<float> apply)
        {
            (this.target, this.duration, this.begin, this.apply) = (target, duration, begin, apply);
            all.Add(this);
            Engine.tickers.Add(Tick);
        }

        bool Tick()
        {
            elapsed += Time.deltaTime;
            if(!killed && target && elapsed < delay){
                return true;
            }
            if(!killed && target){
                if(!begun){ begun = true; begin(); }
                // Progress is linear here; real DOTween applies its default ease (OutQuad), so
                // midway values differ while the end value matches.
                float p = duration > 0f ? Math.Min(1f, (elapsed - delay) / duration) : 1f;
                apply(p);
                if(p < 1f){
                    return true;
                }
            }
            all.Remove(this);
            return false;
        }
    }

    public static class ShortcutExtensions
    {
        public static void DOKill(this Component target) => Tweener.all.ForEach(t => t.killed |= t.target == target);

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration)
        {
            float from = 0f;
            return new Tweener(target, duration, () => from = target.anchoredPosition.y,
                p => target.anchoredPosition = new Vector2(target.anchoredPosition.x, from + (endValue - from) * p));
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            float from = 0f;
            return new Tweener(target, duration, () => from = target.color.a, p => target.color.a = from + (endValue - from) * p);
        }

        // Shakes the scale by punch, fading out, and ends where it began.
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10)
        {
            var from = Vector3.one;
            return new Tweener(target, duration, () => from = target.localScale,
                p => target.localScale = from + punch * ((1f - p) * (float)Math.Sin(p * Math.PI * (vibrato + 1))));
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetDelay<T>(this T t, float delay) where T : Tweener
        {
            t.delay = delay;
            return t;
        }
    }
}
