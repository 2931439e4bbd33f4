// Stand-in for DOTween's shortcut extensions (DG.Tweening) on engine components: each makes a linear Tweener.
using System;
using DG.Tweening.Plugins;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    internal static class Lerp
    {
        internal static float F(float a, float b, float p) { return a + (b - a) * p; }
        internal static Vector2 V2(Vector2 a, Vector2 b, float p) { return new Vector2(F(a.x, b.x, p), F(a.y, b.y, p)); }
        internal static Vector3 V3(Vector3 a, Vector3 b, float p) { return new Vector3(F(a.x, b.x, p), F(a.y, b.y, p), F(a.z, b.z, p)); }
        internal static Color C(Color a, Color b, float p) { return new Color(F(a.r, b.r, p), F(a.g, b.g, p), F(a.b, b.b, p), F(a.a, b.a, p)); }
        internal static Color Alpha(Color c, float a) { return new Color(c.r, c.g, c.b, a); }
        internal static float Snap(float v, bool snapping) { return snapping ? (float)Math.Round(v) : v; }
        internal static Vector2 Snap(Vector2 v, bool snapping) { return new Vector2(Snap(v.x, snapping), Snap(v.y, snapping)); }
        internal static Vector3 Snap(Vector3 v, bool snapping) { return new Vector3(Snap(v.x, snapping), Snap(v.y, snapping), Snap(v.z, snapping)); }

        // Punch and shake swing around the start value and are back on it at the end.
        internal static float Swing(float p, int vibrato)
        {
            if (p <= 0 || p >= 1) return 0;
            return (float)Math.Sin(p * Math.PI * Math.Max(vibrato, 1)) * (1 - p);
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false)
        {
            return new Tweener(t, duration, () => { var s = t.position; return p => t.position = Lerp.Snap(Lerp.V3(s, endValue, p), snapping); });
        }

        public static Tweener DOMoveY(this Transform t, float endValue, float duration, bool snapping = false)
        {
            return new Tweener(t, duration, () =>
            {
                float s = t.position.y;
                return p => { var v = t.position; v.y = Lerp.Snap(Lerp.F(s, endValue, p), snapping); t.position = v; };
            });
        }

        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration, bool snapping = false)
        {
            return new Tweener(t, duration, () => { var s = t.localPosition; return p => t.localPosition = Lerp.Snap(Lerp.V3(s, endValue, p), snapping); });
        }

        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration)
        {
            return new Tweener(t, duration, () => { var s = t.localScale; return p => t.localScale = Lerp.V3(s, endValue, p); });
        }

        public static Tweener DOScale(this Transform t, float endValue, float duration)
        {
            return t.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScaleX(this Transform t, float endValue, float duration)
        {
            return new Tweener(t, duration, () =>
            {
                float s = t.localScale.x;
                return p => { var v = t.localScale; v.x = Lerp.F(s, endValue, p); t.localScale = v; };
            });
        }

        public static Tweener DOScaleY(this Transform t, float endValue, float duration)
        {
            return new Tweener(t, duration, () =>
            {
                float s = t.localScale.y;
                return p => { var v = t.localScale; v.y = Lerp.F(s, endValue, p); t.localScale = v; };
            });
        }

        // LocalAxisAdd turns by endValue (Euler degrees) about the local axes; Fast goes to endValue as world Euler angles.
        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return new Tweener(t, duration, () =>
            {
                if (mode == RotateMode.LocalAxisAdd)
                {
                    var s = t.localRotation;
                    return p => t.localRotation = s * Quaternion.Euler(endValue * p);
                }
                // Fast lerps each Euler angle on its own, so a turn from 350 to 10 degrees sweeps
                // back through 180, whereas DOTween's Fast takes the shortest way.
                var e = t.eulerAngles;
                return p => t.eulerAngles = Lerp.V3(e, endValue, p);
            });
        }

        public static Tweener DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            // vibrato and elasticity are ignored here: the scale swells once toward start plus
            // punch and settles back, whereas DOTween's punch oscillates vibrato times with its
            // elasticity.
            return new Tweener(t, duration, () => { var s = t.localScale; return p => t.localScale = s + punch * Lerp.Swing(p, 1); });
        }

        public static Tweener DOShakePosition(this Transform t, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool snapping = false)
        {
            return t.DOShakePosition(duration, new Vector3(strength, strength, 0), vibrato, randomness, snapping);
        }

        public static Tweener DOShakePosition(this Transform t, float duration, Vector3 strength, int vibrato, float randomness, bool snapping)
        {
            // randomness is ignored here: the shake is a fading sine along strength, the same on
            // every run, whereas DOTween shakes in random directions.
            return new Tweener(t, duration, () =>
            {
                var s = t.position;
                return p => t.position = Lerp.Snap(s + strength * Lerp.Swing(p, vibrato), snapping);
            });
        }

        // Moves through the waypoints at an even speed, from where the transform is when the tween starts.
        public static Tweener DOPath(this Transform t, Vector3[] path, float duration, PathType pathType = PathType.Linear)
        {
            return new Tweener(t, duration, () =>
            {
                var points = new Vector3[path.Length + 1];
                points[0] = t.position;
                Array.Copy(path, 0, points, 1, path.Length);
                return p => t.position = PathPlugin.LinearPoint(points, p);
            });
        }

        public static Tweener DOOrthoSize(this Camera c, float endValue, float duration)
        {
            return new Tweener(c, duration, () => { float s = c.orthographicSize; return p => c.orthographicSize = Lerp.F(s, endValue, p); });
        }

        // Kills the tweens started on this component (not those inside sequences); returns how many.
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }
    }

    public static class ShortcutExtensions43
    {
        public static Tweener DOFade(this SpriteRenderer r, float endValue, float duration)
        {
            return new Tweener(r, duration, () => { float s = r.color.a; return p => r.color = Lerp.Alpha(r.color, Lerp.F(s, endValue, p)); });
        }

        public static Tweener DOColor(this SpriteRenderer r, Color endValue, float duration)
        {
            return new Tweener(r, duration, () => { var s = r.color; return p => r.color = Lerp.C(s, endValue, p); });
        }
    }

    public static class ShortcutExtensions46
    {
        public static Tweener DOFade(this CanvasGroup g, float endValue, float duration)
        {
            return new Tweener(g, duration, () => { float s = g.alpha; return p => g.alpha = Lerp.F(s, endValue, p); });
        }

        public static Tweener DOFade(this Image i, float endValue, float duration)
        {
            return new Tweener(i, duration, () => { float s = i.color.a; return p => i.color = Lerp.Alpha(i.color, Lerp.F(s, endValue, p)); });
        }

        public static Tweener DOFade(this RawImage i, float endValue, float duration)
        {
            return new Tweener(i, duration, () => { float s = i.color.a; return p => i.color = Lerp.Alpha(i.color, Lerp.F(s, endValue, p)); });
        }

        public static Tweener DOFade(this Text x, float endValue, float duration)
        {
            return new Tweener(x, duration, () => { float s = x.color.a; return p => x.color = Lerp.Alpha(x.color, Lerp.F(s, endValue, p)); });
        }

        public static Tweener DOColor(this Text x, Color endValue, float duration)
        {
            return new Tweener(x, duration, () => { var s = x.color; return p => x.color = Lerp.C(s, endValue, p); });
        }

        public static Tweener DOAnchorPos(this RectTransform t, Vector2 endValue, float duration, bool snapping = false)
        {
            return new Tweener(t, duration, () => { var s = t.anchoredPosition; return p => t.anchoredPosition = Lerp.Snap(Lerp.V2(s, endValue, p), snapping); });
        }

        public static Tweener DOSizeDelta(this RectTransform t, Vector2 endValue, float duration, bool snapping = false)
        {
            return new Tweener(t, duration, () => { var s = t.sizeDelta; return p => t.sizeDelta = Lerp.Snap(Lerp.V2(s, endValue, p), snapping); });
        }
    }
}

namespace DG.Tweening.Plugins
{
    // Path plugin: the point at position p (0..1) along straight segments, by length.
    public static class PathPlugin
    {
        public static Vector3 LinearPoint(Vector3[] points, float p)
        {
            float total = 0;
            for (int i = 1; i < points.Length; i++) total += Vector3.Distance(points[i - 1], points[i]);
            if (p >= 1 || total <= 0) return points[points.Length - 1];
            float d = p * total;
            for (int i = 1; i < points.Length; i++)
            {
                float seg = Vector3.Distance(points[i - 1], points[i]);
                if (d <= seg && seg > 0) return Lerp.V3(points[i - 1], points[i], d / seg);
                d -= seg;
            }
            return points[points.Length - 1];
        }
    }
}
