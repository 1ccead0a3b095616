// Stand-in for DOTween's shortcut tweens (DG.Tweening): the Transform and Graphic tweens the
// game calls. Start values are read when the tween starts running.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(target, duration, () => {
                Vector3 a = target.localPosition;
                return f => target.localPosition = a + (endValue - a) * f;
            });
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return LocalMoveAxis(target, 1, endValue, duration);
        }

        public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration)
        {
            return LocalMoveAxis(target, 2, endValue, duration);
        }

        private static Tweener LocalMoveAxis(Transform target, int axis, float endValue, float duration)
        {
            return new Tweener(target, duration, () => {
                float a = target.localPosition[axis];
                return f => {
                    Vector3 p = target.localPosition;
                    p[axis] = a + (endValue - a) * f;
                    target.localPosition = p;
                };
            });
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return new Tweener(target, duration, () => {
                Vector3 a = target.localScale, b = Vector3.one * endValue;
                return f => target.localScale = a + (b - a) * f;
            });
        }

        /// <summary>Fast: the shortest way to endValue; FastBeyond360: the full way to endValue;
        /// LocalAxisAdd: endValue is added as a rotation around the local axes.</summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return new Tweener(target, duration, () => {
                if (mode == RotateMode.LocalAxisAdd) {
                    Quaternion q = target.localRotation;
                    return f => target.localRotation = q * Quaternion.Euler(endValue * f);
                }
                Vector3 a = target.localEulerAngles, d = endValue - a;
                if (mode == RotateMode.Fast) d = new Vector3(Shortest(d.x), Shortest(d.y), Shortest(d.z));
                return f => target.localEulerAngles = a + d * f;
            });
        }

        private static float Shortest(float delta)
        {
            delta %= 360;
            return delta > 180 ? delta - 360 : delta < -180 ? delta + 360 : delta;
        }

        /// <summary>Tweens only the alpha.</summary>
        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return new Tweener(target, duration, () => {
                float a = target.color.a;
                return f => {
                    Color c = target.color;
                    c.a = a + (endValue - a) * f;
                    target.color = c;
                };
            });
        }
    }
}
