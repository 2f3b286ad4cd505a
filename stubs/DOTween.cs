// Stand-in for DOTween (DG.Tweening): tweens that move a value from its value at their start to the end value
// over their duration, advanced each frame by a behaviour of their own on a hidden object kept across scenes.
// Every ease runs linear.
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public enum Ease { OutCubic, InOutCubic, OutQuint, InElastic, OutElastic }
    public enum LoopType { Restart, Yoyo }
    public enum RotateMode { Fast, LocalAxisAdd }

    public delegate void TweenCallback();

    public class Tween
    {
        internal object _id;
        internal Object _target;
        internal bool _hasTarget, _unscaled, _started, _dead;
        internal float _delay, _duration, _elapsed;
        internal int _loops = 1;
        internal LoopType _loopType;
        internal TweenCallback _onComplete;
        internal Action _begin;
        internal Action<float> _apply;

        public bool IsPlaying() => !_dead;

        public void Kill(bool complete = false)
        {
            if (_dead)
                return;
            if (complete && _loops != -1)
                Complete();
            _dead = true;
        }

        internal void Advance(float deltaTime)
        {
            if (_dead)
                return;
            if (_hasTarget && _target == null)
            {
                _dead = true;
                return;
            }
            _elapsed += deltaTime;
            if (_elapsed < _delay)
                return;
            Begin();
            float t = _elapsed - _delay;
            if (_loops != -1 && t >= _duration * _loops)
            {
                Complete();
                return;
            }
            int loop = (int)(t / _duration);
            float progress = (t - loop * _duration) / _duration;
            _apply(_loopType == LoopType.Yoyo && loop % 2 == 1 ? 1 - progress : progress);
        }

        void Begin()
        {
            if (_started)
                return;
            _started = true;
            _begin();
        }

        void Complete()
        {
            Begin();
            _apply(_loopType == LoopType.Yoyo && _loops % 2 == 0 ? 0 : 1);
            _dead = true;
            _onComplete?.Invoke();
        }
    }

    public class Tweener : Tween { }

    public static class TweenSettingsExtensions
    {
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t._delay = delay; return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween => t;
        /// <summary>
        /// Amplitude and period are dropped as well, whereas in DOTween they shape the Elastic,
        /// Back and Flash eases.
        /// </summary>
        public static T SetEase<T>(this T t, Ease ease, float amplitude, float period) where T : Tween => t;
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t._loops = loops; t._loopType = loopType; return t; }
        public static T SetId<T>(this T t, object id) where T : Tween { t._id = id; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t._unscaled = isIndependentUpdate; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t._onComplete = action; return t; }
    }

    public static class DOTween
    {
        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration) =>
            Make(null, () => getter(), v => setter(v), endValue, duration, (a, b, t) => (int)MathF.Round(a + (b - a) * t));

        public static int Kill(object targetOrId, bool complete = false) =>
            KillWhere(t => Equals(t._id, targetOrId) || ReferenceEquals(t._target, targetOrId), complete);

        public static int KillAll(bool complete = false) => KillWhere(t => true, complete);

        static int KillWhere(Func<Tween, bool> match, bool complete)
        {
            Tween[] tweens = DOTweenComponent.Instance._tweens.Where(t => !t._dead && match(t)).ToArray();
            foreach (Tween t in tweens)
                t.Kill(complete);
            return tweens.Length;
        }

        internal static Tweener Make<T>(Object target, Func<T> get, Action<T> set, T end, float duration, Func<T, T, float, T> lerp)
        {
            T start = default;
            var tween = new Tweener { _target = target, _hasTarget = target is not null, _duration = duration };
            tween._begin = () => start = get();
            tween._apply = p => set(lerp(start, end, p));
            DOTweenComponent.Instance._tweens.Add(tween);
            return tween;
        }
    }

    // The hidden behaviour that advances every tween, on scaled or unscaled time.
    internal class DOTweenComponent : MonoBehaviour
    {
        static DOTweenComponent _instance;
        internal readonly List<Tween> _tweens = new List<Tween>();

        internal static DOTweenComponent Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GameObject("[DOTween]").AddComponent<DOTweenComponent>();
                    DontDestroyOnLoad(_instance.gameObject);
                }
                return _instance;
            }
        }

        void Update()
        {
            foreach (Tween t in _tweens.ToArray())
                t.Advance(t._unscaled ? Time.unscaledDeltaTime : Time.deltaTime);
            _tweens.RemoveAll(t => t._dead);
        }
    }

    public static class ShortcutExtensions
    {
        static float Lerp(float a, float b, float t) => a + (b - a) * t;

        static Tweener Fade(Object target, Func<Color> get, Action<Color> set, float endValue, float duration) =>
            DOTween.Make(target, () => get().a, a => { Color c = get(); c.a = a; set(c); }, endValue, duration, Lerp);

        public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
            Fade(target, () => target.color, c => target.color = c, endValue, duration);

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration) =>
            Fade(target, () => target.color, c => target.color = c, endValue, duration);

        public static Tweener DOFade(this AudioSource target, float endValue, float duration) =>
            DOTween.Make(target, () => target.volume, v => target.volume = v, endValue, duration, Lerp);

        public static Tweener DOColor(this Graphic target, Color endValue, float duration) =>
            DOTween.Make(target, () => target.color, c => target.color = c, endValue, duration, Color.Lerp);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            DOTween.Make(target, () => target.localScale, v => target.localScale = v, endValue, duration, Vector3.Lerp);

        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            target.DOScale(Vector3.one * endValue, duration);

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration) =>
            DOTween.Make(target, () => target.position, v => target.position = v, endValue, duration, Vector3.Lerp);

        /// <summary>
        /// snapping is ignored here, whereas in DOTween true rounds the moving value to whole
        /// numbers.
        /// </summary>
        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false) =>
            DOTween.Make(target, () => target.position.x, x => target.position = new Vector3(x, target.position.y, target.position.z), endValue, duration, Lerp);

        public static Tweener DOMoveY(this Transform target, float endValue, float duration) =>
            DOTween.Make(target, () => target.position.y, y => target.position = new Vector3(target.position.x, y, target.position.z), endValue, duration, Lerp);

        public static Tweener DOMoveZ(this Transform target, float endValue, float duration) =>
            DOTween.Make(target, () => target.position.z, z => target.position = new Vector3(target.position.x, target.position.y, z), endValue, duration, Lerp);

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration) =>
            DOTween.Make(target, () => target.localPosition.x, x => target.localPosition = new Vector3(x, target.localPosition.y, target.localPosition.z), endValue, duration, Lerp);

        // LocalAxisAdd turns by the given angles from the local rotation at the start; Fast turns to the rotation.
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            if (mode == RotateMode.LocalAxisAdd)
                return DOTween.Make(target, () => target.localRotation, q => target.localRotation = q, Quaternion.identity, duration,
                    (start, _, t) => start * Quaternion.Euler(endValue * t));
            return DOTween.Make(target, () => target.rotation, q => target.rotation = q, Quaternion.Euler(endValue), duration, Quaternion.Slerp);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration) =>
            DOTween.Make(target, () => target.localRotation, q => target.localRotation = q, Quaternion.Euler(endValue), duration, Quaternion.Slerp);

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration) =>
            DOTween.Make(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, (a, b, t) => a + (b - a) * t);

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration) =>
            DOTween.Make(target, () => target.anchoredPosition.x, x => target.anchoredPosition = new Vector2(x, target.anchoredPosition.y), endValue, duration, Lerp);

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration) =>
            DOTween.Make(target, () => target.anchoredPosition.y, y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, y), endValue, duration, Lerp);

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration) =>
            DOTween.Make(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration, (a, b, t) => a + (b - a) * t);
    }
}
