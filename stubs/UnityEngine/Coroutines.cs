// Stand-in for the engine's coroutines and yield instructions, run by the EngineHost frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Base of the values a coroutine yields to wait on something.</summary>
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        /// <summary>Waits in scaled time (Time.time).</summary>
        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    /// <summary>Resumes later in the same frame, after LateUpdate.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>Checked once a frame; the coroutine resumes when keepWaiting is false.</summary>
    public abstract class CustomYieldInstruction
    {
        /// <summary>
        /// Unlike Unity's CustomYieldInstruction, which implements IEnumerator (MoveNext returning
        /// keepWaiting), this one is no enumerator, so it has no MoveNext, Current or Reset.
        /// Advance never pushes it as a nested routine; IsReady polls keepWaiting instead.
        /// </summary>
        public abstract bool keepWaiting { get; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitUntil(Func<bool> predicate)
        {
            _predicate = predicate;
        }

        public override bool keepWaiting => !_predicate();
    }

    /// <summary>A running coroutine: a stack of enumerators (nested ones on top) and what it waits on.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal static readonly List<Coroutine> Running = new List<Coroutine>();
        private static int _endOfFramePhase;

        private readonly MonoBehaviour _owner;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private object _wait;
        private int _waitFrame;
        private float _resumeTime;
        private int _waitPhase;
        private bool _done;

        private Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _stack.Push(routine);
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: the routine is null.");
                return null;
            }
            if (Object.IsNull(owner) || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner?.name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(owner, routine);
            Running.Add(coroutine);
            coroutine.Advance();
            return coroutine;
        }

        internal void Stop()
        {
            _done = true;
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var c in Running)
            {
                if (c._owner == (object)owner)
                {
                    c._done = true;
                }
            }
        }

        /// <summary>Frame phase after Update: resumes what waits on null, time, a predicate, a coroutine or an operation.</summary>
        internal static void ResumeWaiting()
        {
            foreach (var c in Running.ToArray())
            {
                if (!c._done && !(c._wait is WaitForEndOfFrame) && c.IsReady())
                {
                    c.Advance();
                }
            }
            Running.RemoveAll(c => c._done);
        }

        /// <summary>Frame phase after LateUpdate: resumes what yielded WaitForEndOfFrame before this phase.</summary>
        internal static void ResumeEndOfFrame()
        {
            int phase = ++_endOfFramePhase;
            foreach (var c in Running.ToArray())
            {
                if (!c._done && c._wait is WaitForEndOfFrame && c._waitPhase < phase)
                {
                    c.Advance();
                }
            }
            Running.RemoveAll(c => c._done);
        }

        internal static void Clear()
        {
            Running.Clear();
            _endOfFramePhase = 0;
        }

        private bool IsReady()
        {
            if (_waitFrame >= Time.frameCount)
            {
                return false;
            }
            switch (_wait)
            {
                case WaitForSeconds _:
                    return Time.time >= _resumeTime;
                case CustomYieldInstruction custom:
                    try
                    {
                        return !custom.keepWaiting;
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        _done = true;
                        return false;
                    }
                case Coroutine other:
                    return other._done;
                case AsyncOperation operation:
                    return operation.isDone;
                default:
                    return true;
            }
        }

        /// <summary>Runs until the next real wait; a nested enumerator runs at once and to its end first.</summary>
        private void Advance()
        {
            while (!_done)
            {
                var top = _stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    _done = true;
                    return;
                }
                if (_done)
                {
                    return;
                }
                if (!moved)
                {
                    _stack.Pop();
                    _done = _stack.Count == 0;
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    _stack.Push(nested);
                    continue;
                }
                _wait = top.Current;
                _waitFrame = Time.frameCount;
                _waitPhase = _endOfFramePhase;
                if (_wait is WaitForSeconds seconds)
                {
                    _resumeTime = Time.time + seconds.Seconds;
                }
                return;
            }
        }
    }
}
