// Stands in for Unity's coroutines: StartCoroutine runs to the first yield at once; yield null (next frame),
// WaitForSeconds (game time), a nested IEnumerator (inline sub-coroutine), a Coroutine (waits for its end) and
// an AsyncOperation (web requests are finished at once; the coroutine resumes next frame). A coroutine ends with its behaviour's object.
// One that throws is logged and ends; as in Unity, a coroutine waiting on it never resumes.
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

    public class AsyncOperation : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool finished;
        internal int resumeFrame;          // yield null: not before this frame
        internal double resumeTime;        // WaitForSeconds: not before this game time
        internal Coroutine waitingFor;     // yield a Coroutine
    }

    internal static class Coroutines
    {
        internal static List<Coroutine> running = new List<Coroutine>();

        public static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            running.Add(co);
            Step(co);
            return co;
        }

        public static void Stop(Coroutine co)
        {
            if (co == null) return;
            co.finished = true;
            running.Remove(co);
        }

        public static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in running.ToArray())
                if ((object)co.owner == owner) Stop(co);
        }

        // Once a frame, after Update.
        public static void RunFrame()
        {
            foreach (Coroutine co in running.ToArray())
            {
                if (co.finished) continue;
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { Stop(co); continue; }
                if (Ready(co)) Step(co);
            }
        }

        static bool Ready(Coroutine co)
        {
            if (co.waitingFor != null) return co.waitingFor.finished;
            return Time.frameCount >= co.resumeFrame && UnityHost.timeNow + 1e-6 >= co.resumeTime;
        }

        static void Step(Coroutine co)
        {
            co.waitingFor = null;
            co.resumeFrame = 0;
            co.resumeTime = 0;
            while (!co.finished)
            {
                if (co.stack.Count == 0) { Stop(co); return; }
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString(), co.owner);
                    running.Remove(co);   // not finished: a coroutine waiting on it stays waiting
                    return;
                }
                if (co.finished) return; // stopped from inside
                if (!more) { co.stack.Pop(); continue; }

                object y = top.Current;
                switch (y)
                {
                    case null:
                        co.resumeFrame = Time.frameCount + 1;
                        return;
                    case WaitForSeconds w:
                        co.resumeTime = UnityHost.timeNow + w.seconds;
                        co.resumeFrame = Time.frameCount + 1;
                        return;
                    case Coroutine other:
                        if (other.finished) continue;
                        co.waitingFor = other;
                        return;
                    // The operation's completion is never checked, unlike Unity, which resumes
                    // only once it is done.
                    case AsyncOperation:
                        // as in Unity, even a finished operation resumes its coroutine in a later frame
                        co.resumeFrame = Time.frameCount + 1;
                        return;
                    case IEnumerator nested:
                        co.stack.Push(nested);
                        continue;
                    default:
                        co.resumeFrame = Time.frameCount + 1;
                        return;
                }
            }
        }
    }
}
