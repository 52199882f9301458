// Stand-in for DOTween's shortcut extensions (DG.Tweening.ShortcutExtensions, DOTweenModuleUI and DOTween Pro's
// ShortcutExtensionsTMPText, DOTweenModuleAudio): tweeners on the properties of Transform, RectTransform,
// CanvasGroup, Image, RawImage, Slider, Material, AudioSource and TMP_Text, and DOKill of the tweens on a
// target. Only the shortcuts the game calls.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    internal static class Lerps
    {
        internal static float Float(float a, float b, float t) { return a + (b - a) * t; }
        internal static float AddFloat(float a, float b) { return a + b; }

        internal static Vector2 V2(Vector2 a, Vector2 b, float t)
        {
            return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        }
        internal static Vector2 AddV2(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }

        internal static Vector3 V3(Vector3 a, Vector3 b, float t)
        {
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }
        internal static Vector3 AddV3(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }

        internal static Color Col(Color a, Color b, float t)
        {
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
        internal static Color AddCol(Color a, Color b) { return new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a); }

        internal static Tweener Float(UnityEngine.Object target, Func<float> get, Action<float> set, float end, float duration)
        {
            return TweenManager.Add(new ValueTweener<float>(target, get, set, end, duration, Float, AddFloat));
        }

        internal static Tweener V2(UnityEngine.Object target, Func<Vector2> get, Action<Vector2> set, Vector2 end, float duration, bool snapping)
        {
            Action<Vector2> setter = snapping ? v => set(new Vector2(Mathf.Round(v.x), Mathf.Round(v.y))) : set;
            return TweenManager.Add(new ValueTweener<Vector2>(target, get, setter, end, duration, V2, AddV2));
        }

        internal static Tweener V3(UnityEngine.Object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration, bool snapping = false)
        {
            Action<Vector3> setter = snapping ? v => set(new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z))) : set;
            return TweenManager.Add(new ValueTweener<Vector3>(target, get, setter, end, duration, V3, AddV3));
        }

        internal static Tweener Col(UnityEngine.Object target, Func<Color> get, Action<Color> set, Color end, float duration)
        {
            return TweenManager.Add(new ValueTweener<Color>(target, get, set, end, duration, Col, AddCol));
        }

        // Rotation as Euler angles: Fast turns each axis the short way (within 180 degrees), FastBeyond360
        // turns through the angles as given.
        internal static Tweener Rotation(Transform target, Func<Quaternion> get, Action<Quaternion> set, Vector3 end, float duration, RotateMode mode)
        {
            Func<Vector3, Vector3, Vector3> adjust = null;
            if (mode == RotateMode.Fast)
                adjust = (s, e) => new Vector3(s.x + Shortest(e.x - s.x), s.y + Shortest(e.y - s.y), s.z + Shortest(e.z - s.z));
            return TweenManager.Add(new ValueTweener<Vector3>(target, () => get().eulerAngles, v => set(Quaternion.Euler(v)),
                end, duration, V3, AddV3, adjust));
        }

        static float Shortest(float delta)
        {
            delta %= 360f;
            if (delta > 180f) delta -= 360f;
            if (delta < -180f) delta += 360f;
            return delta;
        }

        internal static Color WithAlpha(Color c, float a) { return new Color(c.r, c.g, c.b, a); }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Lerps.V3(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
        {
            return Lerps.Float(target, () => target.localScale.x,
                x => { Vector3 s = target.localScale; target.localScale = new Vector3(x, s.y, s.z); }, endValue, duration);
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Lerps.V3(target, () => target.position, v => target.position = v, endValue, duration, snapping);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Lerps.V3(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, snapping);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return LocalAxis(target, 0, endValue, duration, snapping);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return LocalAxis(target, 1, endValue, duration, snapping);
        }

        public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return LocalAxis(target, 2, endValue, duration, snapping);
        }

        static Tweener LocalAxis(Transform target, int axis, float endValue, float duration, bool snapping)
        {
            return Lerps.Float(target, () => target.localPosition[axis], v =>
            {
                Vector3 p = target.localPosition;
                p[axis] = snapping ? Mathf.Round(v) : v;
                target.localPosition = p;
            }, endValue, duration);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Lerps.Rotation(target, () => target.rotation, q => target.rotation = q, endValue, duration, mode);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Lerps.Rotation(target, () => target.localRotation, q => target.localRotation = q, endValue, duration, mode);
        }

        public static Tweener DOFloat(this Material target, float endValue, string property, float duration)
        {
            return Lerps.Float(target, () => target.GetFloat(property), v => target.SetFloat(property, v), endValue, duration);
        }

        // Kills the running tweens made on this target; gives back how many.
        public static int DOKill(this Component target, bool complete = false)
        {
            return TweenManager.KillWhere(t => ReferenceEquals(t.target, target), complete);
        }

        public static int DOKill(this Material target, bool complete = false)
        {
            return TweenManager.KillWhere(t => ReferenceEquals(t.target, target), complete);
        }
    }

    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return Lerps.Float(target, () => target.alpha, v => target.alpha = v, endValue, duration);
        }

        public static Tweener DOColor(this Image target, Color endValue, float duration)
        {
            return Lerps.Col(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static Tweener DOFade(this Image target, float endValue, float duration)
        {
            return Lerps.Float(target, () => target.color.a, a => target.color = Lerps.WithAlpha(target.color, a), endValue, duration);
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            endValue = Mathf.Clamp01(endValue);
            return Lerps.Float(target, () => target.fillAmount, v => target.fillAmount = v, endValue, duration);
        }

        public static Tweener DOColor(this RawImage target, Color endValue, float duration)
        {
            return Lerps.Col(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static Tweener DOFade(this RawImage target, float endValue, float duration)
        {
            return Lerps.Float(target, () => target.color.a, a => target.color = Lerps.WithAlpha(target.color, a), endValue, duration);
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Lerps.V2(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, snapping);
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return Lerps.Float(target, () => target.anchoredPosition.x, x =>
                target.anchoredPosition = new Vector2(snapping ? Mathf.Round(x) : x, target.anchoredPosition.y), endValue, duration);
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return Lerps.Float(target, () => target.anchoredPosition.y, y =>
                target.anchoredPosition = new Vector2(target.anchoredPosition.x, snapping ? Mathf.Round(y) : y), endValue, duration);
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Lerps.V2(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration, snapping);
        }

        public static Tweener DOAnchorMin(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Lerps.V2(target, () => target.anchorMin, v => target.anchorMin = v, endValue, duration, snapping);
        }

        public static Tweener DOAnchorMax(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Lerps.V2(target, () => target.anchorMax, v => target.anchorMax = v, endValue, duration, snapping);
        }

        public static Tweener DOValue(this Slider target, float endValue, float duration, bool snapping = false)
        {
            return Lerps.Float(target, () => target.value, v => target.value = snapping ? Mathf.Round(v) : v, endValue, duration);
        }
    }

    public static class DOTweenModuleAudio
    {
        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
        {
            endValue = Mathf.Clamp01(endValue);
            return Lerps.Float(target, () => target.volume, v => target.volume = v, endValue, duration);
        }
    }

    public static class ShortcutExtensionsTMPText
    {
        public static Tweener DOFade(this TMP_Text target, float endValue, float duration)
        {
            return Lerps.Float(target, () => target.alpha, a => target.alpha = a, endValue, duration);
        }

        public static Tweener DOColor(this TMP_Text target, Color endValue, float duration)
        {
            return Lerps.Col(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static Tweener DOScale(this TMP_Text target, float endValue, float duration)
        {
            // Here the tween's target is the text's Transform, so DOKill on the TMP_Text does not
            // reach this tween. DOTween Pro sets the TMP_Text itself as the target.
            return target.transform.DOScale(endValue, duration);
        }

        public static Tweener DOFontSize(this TMP_Text target, float endValue, float duration)
        {
            return Lerps.Float(target, () => target.fontSize, v => target.fontSize = v, endValue, duration);
        }
    }
}
