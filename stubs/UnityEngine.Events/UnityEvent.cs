// Stand-in for UnityEngine.Events (Unity engine): UnityAction delegates, UnityEvent and UnityEvent<T0..T2> with runtime and persistent listeners.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    public enum PersistentListenerMode { EventDefined, Void, Object, Int, Float, String, Bool }

    // A listener set "in the inspector": a target object and a method name, copied (target remapped) by Instantiate.
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public PersistentListenerMode mode;
        public Object objectArgument;
        public int intArgument;
        public float floatArgument;
        public string stringArgument;
        public bool boolArgument;

        internal void Invoke(object[] eventArgs)
        {
            if (target == null || string.IsNullOrEmpty(methodName))
            {
                return;
            }
            object[] args;
            Type[] types;
            switch (mode)
            {
                case PersistentListenerMode.Void: args = new object[0]; types = Type.EmptyTypes; break;
                // The method is looked up by the runtime type of the argument, or Object when it
                // is null; Unity looks it up by the argument type stored with the listener.
                case PersistentListenerMode.Object: args = new object[] { objectArgument }; types = new[] { objectArgument == null ? typeof(Object) : objectArgument.GetType() }; break;
                case PersistentListenerMode.Int: args = new object[] { intArgument }; types = new[] { typeof(int) }; break;
                case PersistentListenerMode.Float: args = new object[] { floatArgument }; types = new[] { typeof(float) }; break;
                case PersistentListenerMode.String: args = new object[] { stringArgument }; types = new[] { typeof(string) }; break;
                case PersistentListenerMode.Bool: args = new object[] { boolArgument }; types = new[] { typeof(bool) }; break;
                default:
                    // Event-defined listeners are matched on the runtime types of the values
                    // passed to Invoke, with a null matching any reference parameter; Unity
                    // matches on the event's declared type arguments, so a method can bind here
                    // that Unity would reject, or the other way round.
                    args = eventArgs;
                    types = new Type[eventArgs.Length];
                    for (int i = 0; i < eventArgs.Length; i++)
                    {
                        types[i] = eventArgs[i] == null ? typeof(object) : eventArgs[i].GetType();
                    }
                    break;
            }
            MethodInfo method = Find(target.GetType(), methodName, types);
            if (method == null)
            {
                Debug.LogError("UnityEvent: no method " + methodName + " on " + target.GetType().Name);
                return;
            }
            try
            {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
            }
        }

        static MethodInfo Find(Type type, string name, Type[] types)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(flags | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name)
                    {
                        continue;
                    }
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length != types.Length)
                    {
                        continue;
                    }
                    bool fits = true;
                    for (int i = 0; i < ps.Length && fits; i++)
                    {
                        fits = ps[i].ParameterType.IsAssignableFrom(types[i]) || (types[i] == typeof(object) && !ps[i].ParameterType.IsValueType);
                    }
                    if (fits)
                    {
                        return m;
                    }
                }
            }
            return null;
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        // Listeners set "in the inspector" (the host wires them): kept by Instantiate.
        List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        // Listeners added by code at run time: not kept by Instantiate, as in Unity.
        [NonSerialized] List<Delegate> m_Calls;

        List<Delegate> Calls { get { return m_Calls ?? (m_Calls = new List<Delegate>()); } }
        List<PersistentCall> Persistent { get { return m_PersistentCalls ?? (m_PersistentCalls = new List<PersistentCall>()); } }

        protected void AddCall(Delegate call)
        {
            if (call != null)
            {
                Calls.Add(call);
            }
        }

        protected void RemoveCall(Delegate call)
        {
            Calls.RemoveAll(c => c.Equals(call));
        }

        // Stand-in for the inspector's listener list (what UnityEventTools.AddPersistentListener does in the editor).
        public void AddPersistentListener(Object target, string methodName)
        {
            Persistent.Add(new PersistentCall { target = target, methodName = methodName, mode = PersistentListenerMode.EventDefined });
        }

        public void AddPersistentListener(Object target, string methodName, int argument)
        {
            Persistent.Add(new PersistentCall { target = target, methodName = methodName, mode = PersistentListenerMode.Int, intArgument = argument });
        }

        public void AddPersistentListener(Object target, string methodName, float argument)
        {
            Persistent.Add(new PersistentCall { target = target, methodName = methodName, mode = PersistentListenerMode.Float, floatArgument = argument });
        }

        public void AddPersistentListener(Object target, string methodName, string argument)
        {
            Persistent.Add(new PersistentCall { target = target, methodName = methodName, mode = PersistentListenerMode.String, stringArgument = argument });
        }

        public void AddPersistentListener(Object target, string methodName, bool argument)
        {
            Persistent.Add(new PersistentCall { target = target, methodName = methodName, mode = PersistentListenerMode.Bool, boolArgument = argument });
        }

        public void AddPersistentListener(Object target, string methodName, Object argument)
        {
            Persistent.Add(new PersistentCall { target = target, methodName = methodName, mode = PersistentListenerMode.Object, objectArgument = argument });
        }

        // Persistent listeners first, then the runtime ones, each on a snapshot of the list (as Unity does).
        protected List<Delegate> BeginInvoke(object[] eventArgs)
        {
            foreach (PersistentCall call in Persistent.ToArray())
            {
                call.Invoke(eventArgs);
            }
            // The runtime list is copied only after the persistent calls have run, so a runtime
            // listener that one of them adds is already called in this Invoke; Unity builds the
            // whole invocation list before calling anything.
            return new List<Delegate>(Calls);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        static readonly object[] NoArgs = new object[0];

        public void AddListener(UnityAction call) { AddCall(call); }
        public void RemoveListener(UnityAction call) { RemoveCall(call); }

        public void Invoke()
        {
            foreach (Delegate call in BeginInvoke(NoArgs))
            {
                ((UnityAction)call)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate call in BeginInvoke(new object[] { arg0 }))
            {
                ((UnityAction<T0>)call)(arg0);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { RemoveCall(call); }

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (Delegate call in BeginInvoke(new object[] { arg0, arg1 }))
            {
                ((UnityAction<T0, T1>)call)(arg0, arg1);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { RemoveCall(call); }

        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (Delegate call in BeginInvoke(new object[] { arg0, arg1, arg2 }))
            {
                ((UnityAction<T0, T1, T2>)call)(arg0, arg1, arg2);
            }
        }
    }
}
