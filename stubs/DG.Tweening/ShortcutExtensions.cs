// Replacement for DOTween's shortcuts (DG.Tweening.ShortcutExtensions): the tweens that the scripts
// start on their components, each taking its start value when it starts.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this Graphic g, float endValue, float duration) =>
            new Tweener(g, duration, () => { float from = g.color.a; return e => g.color = g.color with { a = from + (endValue - from) * e }; });

        public static Tweener DOColor(this Graphic g, Color endValue, float duration) =>
            new Tweener(g, duration, () => { Color from = g.color; return e => g.color = from + (endValue - from) * e; });

        public static Tweener DOScale(this Transform t, float endValue, float duration) =>
            new Tweener(t, duration, () => { Vector3 from = t.localScale; return e => t.localScale = from + (Vector3.one * endValue - from) * e; });

        /// <summary>Swings vibrato times around the start, the backward swings scaled by elasticity, dying out to end where it started.</summary>
        public static Tweener DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) =>
            new Tweener(t, duration, () =>
            {
                Vector3 from = t.localScale;
                return e =>
                {
                    float swing = System.MathF.Sin(e * System.MathF.PI * vibrato) * (1f - e);
                    t.localScale = from + punch * (swing < 0f ? swing * elasticity : swing);
                };
            });

        /// <summary>
        /// Unlike DOTween, which takes a RotateMode (Fast by default, turning the shortest way),
        /// this stub has no mode and moves each Euler angle straight from its start value to the
        /// end value.
        /// </summary>
        public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration) =>
            new Tweener(t, duration, () => { Vector3 from = t.localRotation.eulerAngles; return e => t.localRotation = Quaternion.Euler(from + (endValue - from) * e); });

        /// <summary>
        /// DOTween's DOAnchorPos also takes a snapping flag; this stub has none and never rounds.
        /// </summary>
        public static Tweener DOAnchorPos(this RectTransform t, Vector2 endValue, float duration) =>
            new Tweener(t, duration, () => { Vector2 from = t.anchoredPosition; return e => t.anchoredPosition = from + (endValue - from) * e; });

        public static Tweener DOShakeAnchorPos(this RectTransform t, float duration, float strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true) =>
            t.DOShakeAnchorPos(duration, new Vector3(strength, strength), vibrato, randomness, snapping, fadeOut);

        /// <summary>
        /// Passes through vibrato points, each turned from the last by 180 ± randomness degrees, smaller
        /// and smaller with fadeOut, and ends where it started.
        /// </summary>
        public static Tweener DOShakeAnchorPos(this RectTransform t, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true) =>
            new Tweener(t, duration, () =>
            {
                Vector2 from = t.anchoredPosition;
                var points = new Vector2[vibrato + 2];
                float angle = Random.Range(0f, 360f);
                for (int k = 1; k <= vibrato; k++)
                {
                    float size = fadeOut ? (vibrato + 1 - k) / (float)vibrato : 1f;
                    float rad = angle * System.MathF.PI / 180f;
                    points[k] = new Vector2(System.MathF.Cos(rad) * strength.x, System.MathF.Sin(rad) * strength.y) * size;
                    angle += 180f + Random.Range(-randomness, randomness);
                }
                return e =>
                {
                    float at = e * (vibrato + 1);
                    int i = System.Math.Min((int)at, vibrato);
                    Vector2 p = from + points[i] + (points[i + 1] - points[i]) * (at - i);
                    t.anchoredPosition = snapping ? new Vector2(System.MathF.Round(p.x), System.MathF.Round(p.y)) : p;
                };
            });

        /// <summary>Kills every tween on target, inside sequences too.</summary>
        public static void DOKill(this Component target) => DOTween.Kill(target);
    }
}
