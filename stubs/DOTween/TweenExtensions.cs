// Stand-in for the DOTween tweening library: the settings chained on tweens and the shortcuts that start them.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// The setting extensions write a tween's fields and return the same tween for chaining. The
    /// shortcuts build a TweenerCore from the target's getter and setter with linear interpolation
    /// and register it with the runner.
    /// </summary>
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.EaseType = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.Delay = delay;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            t.Loops = loops;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.OnCompleteCallback = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.OnUpdateCallback = action;
            return t;
        }

        public static TweenerCore<T> From<T>(this TweenerCore<T> t)
        {
            t.Reverse();
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        private static float Lerp(float a, float b, float t) => a + (b - a) * t;

        private static Color Lerp(Color a, Color b, float t)
            => new Color(Lerp(a.r, b.r, t), Lerp(a.g, b.g, t), Lerp(a.b, b.b, t), Lerp(a.a, b.a, t));

        public static TweenerCore<Color> DOColor(this Graphic target, Color endValue, float duration)
            => TweenRunner.Add(new TweenerCore<Color>(target, () => target.color, c => target.color = c, endValue, duration, Lerp));

        public static TweenerCore<float> DOFade(this CanvasGroup target, float endValue, float duration)
            => TweenRunner.Add(new TweenerCore<float>(target, () => target.alpha, a => target.alpha = a, endValue, duration, Lerp));

        public static TweenerCore<float> DOScaleY(this Transform target, float endValue, float duration)
            => TweenRunner.Add(new TweenerCore<float>(target, () => target.localScale.y, y =>
            {
                var s = target.localScale;
                target.localScale = new Vector3(s.x, y, s.z);
            }, endValue, duration, Lerp));

        public static TweenerCore<float> DOLocalMoveX(this Transform target, float endValue, float duration)
            => TweenRunner.Add(new TweenerCore<float>(target, () => target.localPosition.x, x =>
            {
                var p = target.localPosition;
                target.localPosition = new Vector3(x, p.y, p.z);
            }, endValue, duration, Lerp));

        public static TweenerCore<float> DOAnchorPosY(this RectTransform target, float endValue, float duration)
            => TweenRunner.Add(new TweenerCore<float>(target, () => target.anchoredPosition.y, y =>
            {
                var p = target.anchoredPosition;
                target.anchoredPosition = new Vector2(p.x, y);
            }, endValue, duration, Lerp));

        /// <summary>Kills every tween started on this target.</summary>
        public static void DOKill(this Component target)
        {
            // DOKill returns nothing and has no complete argument here, unlike DOTween's, which
            // returns the number of tweens it killed.
            TweenRunner.KillTarget(target);
        }
    }
}
