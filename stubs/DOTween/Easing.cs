// Stand-in for DOTween's ease equations (DG.Tweening.Ease): the usual Penner curves over a fraction 0..1,
// with DOTween's default overshoot (1.70158) for Back and the standard period for Elastic.
using System;

namespace DG.Tweening
{
    internal static class EaseEquations
    {
        const double Overshoot = 1.70158;

        internal static float Evaluate(Ease ease, float fraction)
        {
            double t = fraction;
            switch (ease)
            {
                case Ease.InSine: return (float)(1 - Math.Cos(t * Math.PI / 2));
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InOutSine: return (float)(-(Math.Cos(Math.PI * t) - 1) / 2);
                case Ease.InQuad: return (float)(t * t);
                case Ease.OutQuad: return (float)(1 - (1 - t) * (1 - t));
                case Ease.InOutQuad: return (float)(t < 0.5 ? 2 * t * t : 1 - Math.Pow(-2 * t + 2, 2) / 2);
                case Ease.InCubic: return (float)(t * t * t);
                case Ease.OutCubic: return (float)(1 - Math.Pow(1 - t, 3));
                case Ease.InOutCubic: return (float)(t < 0.5 ? 4 * t * t * t : 1 - Math.Pow(-2 * t + 2, 3) / 2);
                case Ease.OutQuart: return (float)(1 - Math.Pow(1 - t, 4));
                case Ease.InQuint: return (float)Math.Pow(t, 5);
                case Ease.OutExpo: return (float)(t >= 1 ? 1 : 1 - Math.Pow(2, -10 * t));
                case Ease.InOutExpo:
                    if (t <= 0) return 0;
                    if (t >= 1) return 1;
                    return (float)(t < 0.5 ? Math.Pow(2, 20 * t - 10) / 2 : (2 - Math.Pow(2, -20 * t + 10)) / 2);
                case Ease.InElastic:
                    if (t <= 0) return 0;
                    if (t >= 1) return 1;
                    return (float)(-Math.Pow(2, 10 * t - 10) * Math.Sin((t * 10 - 10.75) * (2 * Math.PI / 3)));
                case Ease.OutElastic:
                    if (t <= 0) return 0;
                    if (t >= 1) return 1;
                    return (float)(Math.Pow(2, -10 * t) * Math.Sin((t * 10 - 0.75) * (2 * Math.PI / 3)) + 1);
                case Ease.OutBack:
                    return (float)(1 + (Overshoot + 1) * Math.Pow(t - 1, 3) + Overshoot * Math.Pow(t - 1, 2));
                case Ease.InBounce: return 1 - OutBounce(1 - fraction);
                case Ease.OutBounce: return OutBounce(fraction);
                // Any ease without a case here, Linear aside, comes out linear in this stub,
                // whereas DOTween gives each of its other eases its own curve.
                default: return fraction;
            }
        }

        static float OutBounce(float fraction)
        {
            double t = fraction;
            const double n = 7.5625, d = 2.75;
            if (t < 1 / d) return (float)(n * t * t);
            if (t < 2 / d) { t -= 1.5 / d; return (float)(n * t * t + 0.75); }
            if (t < 2.5 / d) { t -= 2.25 / d; return (float)(n * t * t + 0.9375); }
            t -= 2.625 / d;
            return (float)(n * t * t + 0.984375);
        }
    }
}
