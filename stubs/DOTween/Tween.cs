// Stand-in for the DOTween tweening library: tweens and sequences advanced by the engine's frames.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Top-level tweens are stepped once a frame by a runner component that is created on first
    /// use, using scaled delta time. A tween appended to a sequence is dropped from the runner's
    /// list, and the sequence then sets that tween's position from its own. Step works through the
    /// delay, restarts each loop, clamps at the end and fires the update and complete callbacks.
    /// Goto turns a position into an eased value.
    /// </summary>
    public delegate void TweenCallback();

    public enum Ease
    {
        Linear,
        OutQuad,
        InOutQuad,
        InOutCubic,
        OutElastic,
    }

    /// <summary>
    /// A tween plays from its creation (after its delay), one frame step at a time, scaled time. A tween
    /// whose engine target has been destroyed is killed, as the library's safe mode does.
    /// </summary>
    public abstract class Tween
    {
        internal object Target;
        internal float Delay;
        internal int Loops = 1;
        internal Ease EaseType = Ease.OutQuad;
        internal TweenCallback OnCompleteCallback;
        internal TweenCallback OnUpdateCallback;
        internal bool Sequenced;
        internal bool Playing = true;
        private float _elapsed;
        private int _completedLoops;

        public bool active { get; private set; } = true;

        internal abstract float Duration { get; }

        /// <summary>Sets the tween to a position inside one loop.</summary>
        internal abstract void Goto(float position);

        /// <summary>Advances by a frame's time; false once the tween has ended.</summary>
        internal bool Step(float delta)
        {
            if (!active)
            {
                return false;
            }
            if (Target is UnityEngine.Object o && o == null)
            {
                Kill();
                return false;
            }
            if (!Playing)
            {
                return true;
            }
            _elapsed += delta;
            float position = _elapsed - Delay;
            if (position < 0f)
            {
                return true;
            }
            float duration = Duration;
            while (duration > 0f && position >= duration && (Loops < 0 || _completedLoops + 1 < Loops))
            {
                Goto(duration);
                _completedLoops++;
                _elapsed -= duration;
                position -= duration;
            }
            bool done = Loops >= 0 && position >= duration;
            Goto(done ? duration : position);
            OnUpdateCallback?.Invoke();
            if (done)
            {
                active = false;
                OnCompleteCallback?.Invoke();
            }
            return active;
        }

        /// <summary>
        /// Play here is an instance method that returns nothing, unlike DOTween's Play extension,
        /// which returns the tween for chaining.
        /// </summary>
        public void Play()
        {
            Playing = true;
        }

        /// <summary>
        /// Kill takes no argument here, unlike DOTween's Kill, which can complete the tween before
        /// killing it.
        /// </summary>
        public void Kill()
        {
            active = false;
        }

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InOutQuad:
                    return t < 0.5f ? 2f * t * t : 1f - (float)Math.Pow(-2f * t + 2f, 2) / 2f;
                case Ease.InOutCubic:
                    return t < 0.5f ? 4f * t * t * t : 1f - (float)Math.Pow(-2f * t + 2f, 3) / 2f;
                case Ease.OutElastic:
                    return t <= 0f || t >= 1f ? t
                        : (float)(Math.Pow(2, -10 * t) * Math.Sin((t * 10 - 0.75) * (2 * Math.PI / 3)) + 1);
                default:
                    return 1f - (1f - t) * (1f - t);
            }
        }
    }

    /// <summary>A tween of one value of its target, from the value it finds when it starts to an end value.</summary>
    public abstract class Tweener : Tween
    {
    }

    public sealed class TweenerCore<T> : Tweener
    {
        private readonly Func<T> _getter;
        private readonly Action<T> _setter;
        private readonly Func<T, T, float, T> _lerp;
        private readonly float _duration;
        private T _start;
        private T _end;
        private bool _started;

        internal TweenerCore(object target, Func<T> getter, Action<T> setter, T end, float duration, Func<T, T, float, T> lerp)
        {
            Target = target;
            _getter = getter;
            _setter = setter;
            _end = end;
            _duration = duration;
            _lerp = lerp;
        }

        internal override float Duration => _duration;

        /// <summary>Plays from the given end value to the current one; the target jumps there at once.</summary>
        internal void Reverse()
        {
            _start = _end;
            _end = _getter();
            _started = true;
            _setter(_start);
        }

        internal override void Goto(float position)
        {
            if (!_started)
            {
                _start = _getter();
                _started = true;
            }
            float t = _duration <= 0f ? 1f : Mathf.Clamp01(position / _duration);
            _setter(_lerp(_start, _end, Evaluate(EaseType, t)));
        }
    }

    /// <summary>Tweens and intervals played one after another.</summary>
    public sealed class Sequence : Tween
    {
        private readonly List<KeyValuePair<float, Tween>> _items = new List<KeyValuePair<float, Tween>>();
        private float _duration;

        internal Sequence()
        {
            EaseType = Ease.Linear;
        }

        internal override float Duration => _duration;

        public Sequence Append(Tween tween)
        {
            tween.Sequenced = true;
            _items.Add(new KeyValuePair<float, Tween>(_duration, tween));
            _duration += tween.Delay + tween.Duration;
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            _duration += interval;
            return this;
        }

        internal override void Goto(float position)
        {
            foreach (var item in _items)
            {
                var tween = item.Value;
                if (tween.Target is UnityEngine.Object o && o == null)
                {
                    continue;
                }
                float local = position - item.Key - tween.Delay;
                if (local >= 0f)
                {
                    tween.Goto(Math.Min(local, tween.Duration));
                }
            }
        }
    }

    public static class DOTween
    {
        public static Sequence Sequence() => TweenRunner.Add(new Sequence());
    }

    /// <summary>Steps every playing tween once a frame, from the engine's Update.</summary>
    internal sealed class TweenRunner : MonoBehaviour
    {
        private static TweenRunner _instance;
        private readonly List<Tween> _tweens = new List<Tween>();

        internal static T Add<T>(T tween) where T : Tween
        {
            if (_instance == null)
            {
                // The runner object is not marked DontDestroyOnLoad, unlike DOTween's. A scene
                // change destroys it together with its tweens, and the next Add creates a new one.
                _instance = new GameObject("[DOTween]").AddComponent<TweenRunner>();
            }
            _instance._tweens.Add(tween);
            return tween;
        }

        internal static void KillTarget(object target)
        {
            if (_instance == null)
            {
                return;
            }
            foreach (var tween in _instance._tweens)
            {
                if (ReferenceEquals(tween.Target, target))
                {
                    tween.Kill();
                }
            }
        }

        private void Update()
        {
            foreach (var tween in _tweens.ToArray())
            {
                if (tween.Sequenced || !tween.Step(Time.deltaTime))
                {
                    _tweens.Remove(tween);
                }
            }
        }
    }
}
