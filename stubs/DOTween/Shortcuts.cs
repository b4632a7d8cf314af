// Stands in for DOTween's shortcuts: ShortcutExtensions on Transform and DOTweenModuleUI on Image, CanvasGroup and RectTransform.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration) =>
            new TweenerCore<Vector3, Vector3, VectorOptions>(target, duration, () => target.localScale, v => target.localScale = v, (s, e) => Vector3.Lerp(s, endValue, e));

        /// <summary>Swings the scale toward punch and back vibrato half-swings, the back swings scaled by elasticity, dying out to the start scale.</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            var tween = new TweenerCore<Vector3, Vector3, VectorOptions>(target, duration, () => target.localScale, v => target.localScale = v, (s, e) =>
            {
                float swing = MathF.Sin(e * Math.Max(vibrato, 1) * MathF.PI);
                return s + punch * ((swing < 0f ? swing * elasticity : swing) * (1f - e));
            });
            tween.ease = Ease.Linear;
            return tween;
        }

        /// <summary>Jumps the local position through vibrato-per-second random offsets of strength (each turned at most randomness degrees from the reverse of the last), shrinking with fadeOut, and back to the start.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full)
        {
            // Seeded from the frame count, so shakes created in the same frame with equal
            // arguments follow the same path; DOTween draws each shake from Unity's shared random
            // generator instead, so such shakes differ.
            var random = new System.Random(Time.frameCount);
            int count = Math.Max(1, (int)(vibrato * duration));
            var knots = new Vector3[count + 2];
            Vector3 direction = RandomDirection(random);
            for (int i = 1; i <= count; i++)
            {
                if (i > 1) direction = Turn(-direction, randomness, random);
                knots[i] = direction * (strength * (fadeOut ? 1f - (i - 1f) / count : 1f));
            }
            var tween = new TweenerCore<Vector3, Vector3, VectorOptions>(target, duration, () => target.localPosition, v => target.localPosition = v, (s, e) =>
            {
                float at = e * (count + 1);
                int i = Math.Min((int)at, count);
                Vector3 offset = e >= 1f ? Vector3.zero : Vector3.Lerp(knots[i], knots[i + 1], at - i);
                // Snapping here rounds only the offset, so a start position that is off whole
                // units stays off them; DOTween's snapping rounds the value it sets.
                return s + (snapping ? new Vector3(MathF.Round(offset.x), MathF.Round(offset.y), MathF.Round(offset.z)) : offset);
            });
            tween.ease = Ease.Linear;
            return tween;
        }

        static Vector3 RandomDirection(System.Random random)
        {
            while (true)
            {
                var v = new Vector3((float)random.NextDouble() * 2f - 1f, (float)random.NextDouble() * 2f - 1f, (float)random.NextDouble() * 2f - 1f);
                if (v.sqrMagnitude > 0.01f && v.sqrMagnitude <= 1f) return v.normalized;
            }
        }

        static Vector3 Turn(Vector3 axis, float degrees, System.Random random)
        {
            Vector3 r = RandomDirection(random);
            Vector3 side = r - axis * Vector3.Dot(r, axis);
            if (side.sqrMagnitude < 1e-6f) return axis;
            float angle = (float)random.NextDouble() * degrees * Mathf.Deg2Rad;
            return axis * MathF.Cos(angle) + side.normalized * MathF.Sin(angle);
        }
    }

    public static class DOTweenModuleUI
    {
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Image target, Color endValue, float duration) =>
            new TweenerCore<Color, Color, ColorOptions>(target, duration, () => target.color, c => target.color = c, (s, e) => Color.Lerp(s, endValue, e));

        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration) =>
            new TweenerCore<float, float, FloatOptions>(target, duration, () => target.alpha, a => target.alpha = a, (s, e) => s + (endValue - s) * e);

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            new TweenerCore<Vector2, Vector2, VectorOptions>(target, duration, () => target.anchoredPosition, p => target.anchoredPosition = p, (s, e) =>
            {
                Vector2 p = Vector2.Lerp(s, endValue, e);
                return snapping ? new Vector2(MathF.Round(p.x), MathF.Round(p.y)) : p;
            });
    }
}
