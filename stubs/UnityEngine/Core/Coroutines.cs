// Stand-in for the Unity engine: coroutines and the things they can wait for.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForSecondsRealtime : YieldInstruction { internal readonly float seconds; public WaitForSecondsRealtime(float time) { seconds = time; } }
    public sealed class WaitUntil : YieldInstruction { internal readonly Func<bool> predicate; public WaitUntil(Func<bool> predicate) { this.predicate = predicate; } }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        object _wait;
        float _until;
        internal int lastFrame = -1;
        internal bool done { get; private set; }

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; _stack.Push(routine); }
        internal void Stop() { done = true; _stack.Clear(); }

        bool Ready()
        {
            switch (_wait)
            {
                case null: return true;
                case WaitForSeconds _: return Time.time >= _until;
                case WaitForSecondsRealtime _: return Time.unscaledTime >= _until;
                case WaitUntil w: return w.predicate();
                case Coroutine c: return c.done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        /// <summary>Runs the routine up to its next yield, if what it waits for has come.</summary>
        internal void Step()
        {
            if (done || lastFrame == Time.frameCount) return;
            if (!Ready()) return;
            lastFrame = Time.frameCount;
            _wait = null;
            while (_stack.Count > 0)
            {
                IEnumerator top = _stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogError(e.ToString()); Stop(); return; }
                if (done) return;
                if (!more) { _stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { _stack.Push(nested); continue; }
                _wait = y;
                if (y is WaitForSeconds ws) _until = Time.time + ws.seconds;
                else if (y is WaitForSecondsRealtime wr) _until = Time.unscaledTime + wr.seconds;
                return;
            }
            done = true;
        }
    }
}
