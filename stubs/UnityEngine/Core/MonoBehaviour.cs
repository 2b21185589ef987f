// Stand-in for UnityEngine (Unity engine): MonoBehaviour (Invoke by name, coroutines, print).
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Unity's MonoBehaviour also has InvokeRepeating, which this stub does not declare; the only
    /// invoke it offers is the one-shot Invoke.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;     // Awake ran
        internal bool m_Live;       // OnEnable ran and OnDisable not since
        internal bool m_Started;    // Start ran

        public static void print(object message) { Debug.Log(message); }

        // ---------------- Invoke ----------------

        public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time, -1f); }

        public void CancelInvoke() { Engine.CancelInvokes(this, null); }
        public void CancelInvoke(string methodName) { Engine.CancelInvokes(this, methodName ?? ""); }
        public bool IsInvoking() { return Engine.IsInvoking(this, null); }
        public bool IsInvoking(string methodName) { return Engine.IsInvoking(this, methodName ?? ""); }

        // ---------------- coroutines ----------------

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            return Coroutine.Start(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null, false); }
        public Coroutine StartCoroutine(string methodName, object value) { return StartCoroutine(methodName, value, true); }

        Coroutine StartCoroutine(string methodName, object value, bool hasValue)
        {
            MethodInfo m = Engine.FindMethod(GetType(), methodName, hasValue, value);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            if (!m_GameObject.IsLive)
            {
                Coroutine.LogInactive(this);
                return null;
            }
            IEnumerator e;
            try { e = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null); }
            catch (TargetInvocationException ex) { Engine.ReportException(ex.InnerException ?? ex); return null; }
            return e == null ? null : Coroutine.Start(this, e, methodName);
        }

        public void StopCoroutine(IEnumerator routine) { Coroutine.Stop(this, routine, null, null); }
        public void StopCoroutine(Coroutine routine) { Coroutine.Stop(this, null, routine, null); }
        public void StopCoroutine(string methodName) { Coroutine.Stop(this, null, null, methodName); }
        public void StopAllCoroutines() { Coroutine.StopAll(this); }
    }
}
