// Stand-in for Unity (not Unity): coroutines and the yield instructions the scripts use. A
// coroutine runs at once up to its first yield, then resumes after Update in a later frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// A plain YieldInstruction that Advance checks by type here, while Unity's
    /// WaitForSecondsRealtime is a CustomYieldInstruction with a settable waitTime.
    /// </summary>
    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    /// <summary>
    /// Both fall to the default case in Advance, so the routine resumes after Update in a later
    /// frame like any other yield. Unity resumes WaitForEndOfFrame at the end of the frame and
    /// WaitForFixedUpdate after the next physics step.
    /// </summary>
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly string methodName;
        internal bool done;

        readonly List<Coroutine> waiters = new List<Coroutine>();
        Coroutine waitingOn;
        int yieldFrame;
        float resumeTime = float.NegativeInfinity;
        bool realtime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.owner = owner;
            this.routine = routine;
            this.methodName = methodName;
        }

        internal bool Ready
            => !done && waitingOn == null && Engine.Frame > yieldFrame
               && (realtime ? Time.realtimeSinceStartup : Time.time) >= resumeTime;

        // Runs the routine until it yields something that makes it wait, or ends.
        internal void Advance()
        {
            while (!done)
            {
                bool more;
                try
                {
                    more = routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                }
                if (done) return;
                if (!more)
                {
                    Finish();
                    return;
                }

                object current = routine.Current;
                yieldFrame = Engine.Frame;
                resumeTime = float.NegativeInfinity;
                realtime = false;
                switch (current)
                {
                    case WaitForSeconds w:
                        resumeTime = Time.time + w.seconds;
                        return;
                    case WaitForSecondsRealtime w:
                        realtime = true;
                        resumeTime = Time.realtimeSinceStartup + w.seconds;
                        return;
                    case Coroutine child:
                        if (child.done) continue;
                        WaitOn(child);
                        return;
                    case IEnumerator nested:
                        var started = Engine.StartCoroutine(owner, nested, null);
                        if (started == null || started.done) continue;
                        WaitOn(started);
                        return;
                    default:
                        return;
                }
            }
        }

        void WaitOn(Coroutine child)
        {
            waitingOn = child;
            child.waiters.Add(this);
        }

        void Finish()
        {
            done = true;
            foreach (var waiter in waiters)
            {
                if (waiter.done || waiter.waitingOn != this) continue;
                waiter.waitingOn = null;
                waiter.Advance();
            }
            waiters.Clear();
        }

        internal void Stop() => done = true;
    }
}
