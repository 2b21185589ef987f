// Stand-in for UnityEngine (Unity engine): Coroutine, YieldInstruction, WaitForSeconds, WaitForSecondsRealtime, WaitForEndOfFrame, WaitForFixedUpdate, WaitUntil, WaitWhile, CustomYieldInstruction, AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntil;
        public float waitTime { get; set; }
        /// <summary>
        /// The deadline is fixed here when the object is built. Setting waitTime later, or yielding
        /// the same instance again, does not restart the wait. Unity starts the timer on the first
        /// keepWaiting check and resets it when the wait ends, so an instance can be reused there.
        /// </summary>
        public WaitForSecondsRealtime(float time) { waitTime = time; m_WaitUntil = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < m_WaitUntil - 1E-05f; } }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return !m_Predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return m_Predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_Done = true;
        public bool isDone { get { return m_Done; } }
        /// <summary>
        /// This stub's progress is only ever 1 or a fixed 0.9, with nothing in between. Unity
        /// reports the operation's real progress as it runs.
        /// </summary>
        public float progress { get { return m_Done ? 1f : 0.9f; } }
        public event Action<AsyncOperation> completed
        {
            add { if (m_Done) value(this); else m_Completed += value; }
            remove { m_Completed -= value; }
        }
        Action<AsyncOperation> m_Completed;
        internal void Complete() { m_Done = true; var c = m_Completed; m_Completed = null; if (c != null) c(this); }
    }

    public sealed class Coroutine : YieldInstruction
    {
        enum Wait { None, NextFrame, Seconds, FixedUpdate, EndOfFrame, Other, Async }

        internal static readonly List<Coroutine> s_All = new List<Coroutine>();

        readonly MonoBehaviour m_Owner;
        readonly IEnumerator m_Root;
        readonly string m_MethodName;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        Wait m_Wait;
        int m_MinFrame;
        double m_Until;
        Coroutine m_Other;
        AsyncOperation m_Async;

        Coroutine(MonoBehaviour owner, IEnumerator root, string methodName)
        {
            m_Owner = owner; m_Root = root; m_MethodName = methodName;
            m_Stack.Push(root);
        }

        internal static void LogInactive(MonoBehaviour owner)
        {
            Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (owner.m_Destroyed) return null;
            if (!owner.gameObject.IsLive) { LogInactive(owner); return null; }
            var c = new Coroutine(owner, routine, methodName);
            s_All.Add(c);
            c.Step();
            return c;
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine, Coroutine co, string methodName)
        {
            foreach (Coroutine c in s_All.ToArray())
            {
                if (!ReferenceEquals(c.m_Owner, owner)) continue;
                if ((routine != null && ReferenceEquals(c.m_Root, routine)) || (co != null && ReferenceEquals(c, co)) || (methodName != null && c.m_MethodName == methodName))
                    c.Finish();
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_All.ToArray())
                if (ReferenceEquals(c.m_Owner, owner)) c.Finish();
        }

        internal static void StopAllOn(GameObject go)
        {
            foreach (Coroutine c in s_All.ToArray())
                if (ReferenceEquals(c.m_Owner.m_GameObject, go)) c.Finish();
        }

        internal static void Clear() { foreach (Coroutine c in s_All) c.m_Done = true; s_All.Clear(); }

        void Finish()
        {
            m_Done = true;
            s_All.Remove(this);
        }

        internal static void RunPhase(Engine.Phase phase)
        {
            foreach (Coroutine c in s_All.ToArray())
            {
                if (c.m_Done) continue;
                if (c.m_Owner.m_Destroyed) { c.Finish(); continue; }
                if (c.Due(phase)) c.Step();
            }
        }

        bool Due(Engine.Phase phase)
        {
            if (Time.s_FrameCount < m_MinFrame) return false;
            switch (m_Wait)
            {
                case Wait.FixedUpdate: return phase == Engine.Phase.Fixed;
                case Wait.EndOfFrame: return phase == Engine.Phase.EndOfFrame;
                case Wait.NextFrame: return phase == Engine.Phase.Update;
                case Wait.Seconds: return phase == Engine.Phase.Update && Engine.s_TimeD >= m_Until - 1E-06;
                case Wait.Other: return phase == Engine.Phase.Update && (m_Other == null || m_Other.m_Done);
                case Wait.Async: return phase == Engine.Phase.Update && (m_Async == null || m_Async.isDone);
            }
            return false;
        }

        void Step()
        {
            int frame = Time.s_FrameCount;
            while (!m_Done)
            {
                if (m_Stack.Count == 0) { Finish(); return; }
                IEnumerator top = m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Engine.ReportException(e);
                    Finish();
                    return;
                }
                if (m_Done) return;
                if (!moved) { m_Stack.Pop(); continue; }
                object y = top.Current;
                var nested = y as IEnumerator;
                if (nested != null) { m_Stack.Push(nested); continue; }
                m_Other = null; m_Async = null;
                if (y == null) { m_Wait = Wait.NextFrame; m_MinFrame = frame + 1; }
                else if (y is WaitForSeconds) { m_Wait = Wait.Seconds; m_Until = Engine.s_TimeD + ((WaitForSeconds)y).m_Seconds; m_MinFrame = frame + 1; }
                else if (y is WaitForFixedUpdate) { m_Wait = Wait.FixedUpdate; m_MinFrame = Engine.s_Phase == Engine.Phase.Fixed ? frame : frame + 1; }
                else if (y is WaitForEndOfFrame) { m_Wait = Wait.EndOfFrame; m_MinFrame = Engine.s_Phase == Engine.Phase.EndOfFrame || Engine.s_Phase == Engine.Phase.Outside ? frame + 1 : frame; }
                else if (y is Coroutine) { m_Wait = Wait.Other; m_Other = (Coroutine)y; m_MinFrame = frame + 1; }
                else if (y is AsyncOperation) { m_Wait = Wait.Async; m_Async = (AsyncOperation)y; m_MinFrame = frame + 1; }
                else { m_Wait = Wait.NextFrame; m_MinFrame = frame + 1; }
                return;
            }
        }
    }
}
