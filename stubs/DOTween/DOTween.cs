// Stand-in for DOTween (DG.Tweening), the tweening package: float tweens and shortcuts for Transform,
// RectTransform, Rigidbody2D and a tween's own timeScale, with delay, speed-based durations, relative
// ends, loops (Restart, Yoyo, Incremental), punches, ids and callbacks. Playing tweens are ticked once a
// frame by a script on a "[DOTween]" object made on first need. Eases are taken, but every tween is linear.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease { Linear, OutQuad, InOutSine, InCirc, InOutCirc, OutExpo, InOutExpo, InBack, OutBack, InOutElastic }

    public enum LoopType { Restart, Yoyo, Incremental }

    /// <summary>The engine's frame is a fixed step, so Normal, Late and Fixed all tick once a frame.</summary>
    public enum UpdateType { Normal, Late, Fixed }

    public delegate void TweenCallback();

    /// <summary>Timing, loops and callbacks; the values it drives are the Tweener's.</summary>
    public abstract class Tween
    {
        public float timeScale = 1f;
        internal bool independent, relative, speedBased, playing, started, dead;
        internal float delay, duration, elapsed;
        internal int loops = 1, loopsDone;
        internal LoopType loopType;
        internal object id;
        internal TweenCallback onStart, onStepComplete, onComplete;

        internal Tween(float duration)
        {
            this.duration = duration;
            // Here a new tween is only listed, and it stays still until Play is called on it.
            // DOTween, by default, starts every new tween playing on its own.
            DOTween.Add(this);
        }

        /// <summary>True once the Unity object it drives has been destroyed.</summary>
        internal abstract bool TargetLost { get; }
        /// <summary>Reads the start value, works out the end and, when speed-based, the duration.</summary>
        internal abstract void Begin();
        /// <summary>Writes the value at t (0 start, 1 end) of the current loop's span.</summary>
        internal abstract void Apply(float t);
        /// <summary>Incremental loops: moves both ends on by one span.</summary>
        internal abstract void Shift();

        float Along(float t) => loopType == LoopType.Yoyo && loopsDone % 2 == 1 ? 1f - t : t;

        internal void Tick(float dt)
        {
            if (TargetLost) { Kill(); return; }
            if (!started)
            {
                delay -= dt;
                if (delay > 0f) return;
                dt = -delay;
                delay = 0f;
                started = true;
                Begin();
                onStart?.Invoke();
                if (dead || !playing) return;
            }
            elapsed += dt;
            while (true)
            {
                if (elapsed < duration) { Apply(Along(elapsed / duration)); return; }
                Apply(Along(1f));
                elapsed -= duration;
                loopsDone++;
                bool last = loops >= 0 && loopsDone >= Math.Max(1, loops);
                if (last) End();
                else if (loopType == LoopType.Incremental) Shift();
                onStepComplete?.Invoke();
                if (last) { onComplete?.Invoke(); return; }
                if (dead || !playing || duration <= 0f) return;
            }
        }

        void End()
        {
            dead = true;
            playing = false;
            DOTween.Remove(this);
        }

        /// <summary>Stops at once, where it is, without calling OnComplete.</summary>
        internal void Kill()
        {
            if (!dead) End();
        }
    }

    /// <summary>A tween of one value, held as a Vector3 (float values use x) with a getter and a setter.</summary>
    public sealed class Tweener : Tween
    {
        readonly UnityEngine.Object target;
        readonly Func<Vector3> getter;
        readonly Action<Vector3> setter;
        readonly Vector3 given;
        internal bool angles, punch;
        internal int vibrato;
        internal float elasticity;
        Vector3 from, to;

        internal Tweener(UnityEngine.Object target, Func<Vector3> getter, Action<Vector3> setter, Vector3 end, float duration)
            : base(duration)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            given = end;
        }

        internal override bool TargetLost => target is not null && target == null;

        internal override void Begin()
        {
            from = getter();
            to = punch ? from : relative ? from + given : given;
            if (angles && !relative) to = from + new Vector3(Turn(from.x, to.x), Turn(from.y, to.y), Turn(from.z, to.z));
            if (speedBased && !punch) duration = duration > 0f ? (to - from).magnitude / duration : 0f;
        }

        /// <summary>The shortest signed turn from one angle to another, as Transform rotations take.</summary>
        static float Turn(float a, float b) => Mathf.Repeat(b - a + 180f, 360f) - 180f;

        internal override void Apply(float t) => setter(punch ? from + given * Swing(t) : Vector3.Lerp(from, to, t));

        /// <summary>Punch offset factor: vibrato half-swings, fading to 0 at the end; back-swings scaled by elasticity.</summary>
        float Swing(float t)
        {
            if (t >= 1f) return 0f;
            float s = Mathf.Sin(Mathf.PI * Math.Max(1, vibrato) * t) * (1f - t);
            return s < 0f ? s * elasticity : s;
        }

        internal override void Shift()
        {
            var span = to - from;
            from += span;
            to += span;
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static Ticker ticker;

        static DOTween()
        {
            Engine.Cleared += () =>
            {
                KillAll();
                ticker = null;
            };
        }

        public static Tweener To(Func<float> getter, Action<float> setter, float endValue, float duration) =>
            new Tweener(null, () => new Vector3(getter(), 0f, 0f), v => setter(v.x), new Vector3(endValue, 0f, 0f), duration);

        /// <summary>Kills every tween whose id equals the given one.</summary>
        public static void Kill(object id)
        {
            // Only ids are matched here. DOTween's Kill also kills the tweens whose target is the
            // given object.
            foreach (var t in tweens.FindAll(t => t.id != null && t.id.Equals(id))) t.Kill();
        }

        public static void KillAll()
        {
            foreach (var t in tweens.ToArray()) t.Kill();
            tweens.Clear();
        }

        internal static void Add(Tween t)
        {
            if (Engine.IsQuitting) t.dead = true;
            else tweens.Add(t);
        }

        internal static void Remove(Tween t) => tweens.Remove(t);

        internal static void Play(Tween t)
        {
            if (t.dead) return;
            if (Engine.IsQuitting) { t.Kill(); return; }
            t.playing = true;
            if (ticker == null) ticker = new GameObject("[DOTween]").AddComponent<Ticker>();
        }

        static void Tick()
        {
            foreach (var t in tweens.ToArray())
            {
                if (t.dead || !t.playing) continue;
                try
                {
                    t.Tick((t.independent ? Time.unscaledDeltaTime : Time.deltaTime) * t.timeScale);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        sealed class Ticker : MonoBehaviour
        {
            void Update() => Tick();
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween => t;
        public static T SetEase<T>(this T t, AnimationCurve curve) where T : Tween => t;
        public static T SetDelay<T>(this T t, float delay) where T : Tween { if (t != null && !t.started) t.delay = delay; return t; }
        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween { if (t != null && !t.started) t.relative = isRelative; return t; }
        public static T SetSpeedBased<T>(this T t, bool isSpeedBased = true) where T : Tween { if (t != null && !t.started) t.speedBased = isSpeedBased; return t; }
        public static T SetId<T>(this T t, object id) where T : Tween { if (t != null) t.id = id; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween => t.SetUpdate(UpdateType.Normal, isIndependentUpdate);

        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween
        {
            if (t == null) return t;
            t.independent = isIndependentUpdate;
            return t;
        }

        /// <summary>loops -1 repeats forever.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            if (t == null) return t;
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onStart = action; return t; }
        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onStepComplete = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onComplete = action; return t; }

        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null) DOTween.Play(t);
            return t;
        }

        public static void Kill(this Tween t) => t?.Kill();

        public static void TogglePause(this Tween t)
        {
            if (t == null || t.dead) return;
            if (t.playing) t.playing = false;
            else DOTween.Play(t);
        }
    }

    public static class ShortcutExtensions
    {
        static Tweener Float(UnityEngine.Object target, Func<float> get, Action<float> set, float end, float duration) =>
            new Tweener(target, () => new Vector3(get(), 0f, 0f), v => set(v.x), new Vector3(end, 0f, 0f), duration);

        public static Tweener DOMoveX(this Transform t, float endValue, float duration) =>
            Float(t, () => t.position.x, x => t.position = new Vector3(x, t.position.y, t.position.z), endValue, duration);

        public static Tweener DOMoveY(this Transform t, float endValue, float duration) =>
            Float(t, () => t.position.y, y => t.position = new Vector3(t.position.x, y, t.position.z), endValue, duration);

        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) =>
            new Tweener(t, () => t.localScale, v => t.localScale = v, endValue, duration);

        public static Tweener DOScaleX(this Transform t, float endValue, float duration) =>
            Float(t, () => t.localScale.x, x => t.localScale = new Vector3(x, t.localScale.y, t.localScale.z), endValue, duration);

        public static Tweener DOScaleY(this Transform t, float endValue, float duration) =>
            Float(t, () => t.localScale.y, y => t.localScale = new Vector3(t.localScale.x, y, t.localScale.z), endValue, duration);

        /// <summary>World Euler angles, each taking the shorter way round.</summary>
        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration) =>
            new Tweener(t, () => t.eulerAngles, v => t.eulerAngles = v, endValue, duration) { angles = true };

        public static Tweener DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) =>
            new Tweener(t, () => t.localScale, v => t.localScale = v, punch, duration) { punch = true, vibrato = vibrato, elasticity = Mathf.Clamp01(elasticity) };

        /// <summary>
        /// snapping is ignored here. In DOTween, true makes the tween round its values to whole
        /// numbers.
        /// </summary>
        public static Tweener DOPunchPosition(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false) =>
            new Tweener(t, () => t.position, v => t.position = v, punch, duration)
            { punch = true, vibrato = vibrato, elasticity = Mathf.Clamp01(elasticity) };

        public static Tweener DOMove(this Rigidbody2D body, Vector2 endValue, float duration) =>
            new Tweener(body, () => body.position, v => body.position = v, endValue, duration);

        public static Tweener DOMoveX(this Rigidbody2D body, float endValue, float duration) =>
            Float(body, () => body.position.x, x => body.position = new Vector2(x, body.position.y), endValue, duration);

        /// <summary>Degrees, taken as given: no wrapping, so 0 to 360 is a full turn.</summary>
        public static Tweener DORotate(this Rigidbody2D body, float endValue, float duration) =>
            Float(body, () => body.rotation, r => body.rotation = r, endValue, duration);

        public static Tweener DOAnchorPos(this RectTransform t, Vector2 endValue, float duration) =>
            new Tweener(t, () => t.anchoredPosition, v => t.anchoredPosition = v, endValue, duration);

        /// <summary>Tweens another tween's timeScale field.</summary>
        public static Tweener DOTimeScale(this Tween target, float endValue, float duration) =>
            Float(null, () => target.timeScale, s => target.timeScale = s, endValue, duration);
    }
}
