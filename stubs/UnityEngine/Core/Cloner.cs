// Stand-in for UnityEngine (Unity engine): what Object.Instantiate does (clone the GameObject tree and copy serialised fields, remapping references into the clone).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const int MaxDepth = 10;
        static readonly Assembly s_StubAssembly = typeof(Object).Assembly;

        sealed class Context
        {
            public readonly Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            public readonly Dictionary<object, object> copies = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        }

        internal static Object CloneAt(Object original, Transform parent, Vector3 position, Quaternion rotation)
        {
            return Clone(original, parent, true, true, position, rotation, true);
        }

        internal static Object Clone(Object original, Transform parent, bool hasParent, bool worldStays, Vector3 position, Quaternion rotation)
        {
            return Clone(original, parent, hasParent, worldStays, position, rotation, false);
        }

        static Object Clone(Object original, Transform parent, bool hasParent, bool worldStays, Vector3 position, Quaternion rotation, bool placed)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject;
            Component srcComp = original as Component;
            if (ReferenceEquals(srcGo, null) && !ReferenceEquals(srcComp, null)) srcGo = srcComp.gameObject;
            var ctx = new Context();
            if (ReferenceEquals(srcGo, null)) return CloneAsset(original, ctx);

            Transform srcT = srcGo.transform;
            GameObject clone = CloneTree(srcT, ctx);
            clone.name = srcGo.name + "(Clone)";
            foreach (var kv in ctx.map)
            {
                var sc = kv.Key as Component;
                if (ReferenceEquals(sc, null) || sc is Transform) continue;
                CopyFields(sc, kv.Value, ctx);
            }

            Transform ct = clone.transform;
            Transform p = hasParent ? parent : null;
            if (p != null)
            {
                ct.m_Parent = p;
                p.m_Children.Add(ct);
            }
            if (placed)
            {
                ct.position = position;
                ct.rotation = rotation;
            }
            else if (p == null || worldStays)
            {
                ct.position = srcT.position;
                ct.rotation = srcT.rotation;
            }
            // else: the local values copied in CloneTree stay

            Engine.RefreshTree(clone);
            return ReferenceEquals(srcComp, null) ? clone : ctx.map[srcComp];
        }

        static GameObject CloneTree(Transform src, Context ctx)
        {
            GameObject sg = src.gameObject;
            var g = new GameObject(sg.name);
            g.tag = sg.tag;
            g.layer = sg.layer;
            g.m_ActiveSelf = sg.m_ActiveSelf;
            g.hideFlags = sg.hideFlags;
            g.isStatic = sg.isStatic;
            ctx.map[sg] = g;
            Transform t = g.transform;
            ctx.map[src] = t;
            t.localPosition = src.localPosition;
            t.localRotation = src.localRotation;
            t.localScale = src.localScale;
            foreach (Component c in sg.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component n = g.AddComponentRaw(c.GetType());
                var sb = c as Behaviour;
                if (!ReferenceEquals(sb, null)) ((Behaviour)n).m_Enabled = sb.m_Enabled;
                ctx.map[c] = n;
            }
            foreach (Transform child in src.m_Children)
            {
                GameObject cg = CloneTree(child, ctx);
                cg.transform.m_Parent = t;
                t.m_Children.Add(cg.transform);
            }
            return g;
        }

        static Object CloneAsset(Object original, Context ctx)
        {
            Type type = original.GetType();
            Object copy = (Object)Create(type);
            ctx.map[original] = copy;
            CopyFields(original, copy, ctx);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static object Create(Type type)
        {
            try { return Activator.CreateInstance(type, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(type); }
        }

        static bool IsStub(Type t) { return t.Assembly == s_StubAssembly; }

        static bool IsCoreBase(Type t)
        {
            return t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Object) || t == typeof(object) || t == typeof(ValueType);
        }

        // copies the instance fields of src into dst: every field of a stand-in type but [NonSerialized] ones,
        // the Unity-serialised ones (public or [SerializeField]) of the game's types
        static void CopyFields(object src, object dst, Context ctx, int depth = 0)
        {
            for (Type t = src.GetType(); t != null && !IsCoreBase(t); t = t.BaseType)
            {
                bool stub = IsStub(t);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
#pragma warning disable SYSLIB0050
                    if ((f.Attributes & FieldAttributes.NotSerialized) != 0) continue;   // [NonSerialized]
#pragma warning restore SYSLIB0050
                    if (!stub)
                    {
                        if (f.IsInitOnly) continue;
                        if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                        if (!IsSerializable(f.FieldType, true)) continue;
                    }
                    object v = f.GetValue(src);
                    f.SetValue(dst, CloneValue(v, ctx, depth, stub));
                }
            }
        }

        // what Unity's serialiser gives a new component of the game: no serialised field is null
        // (strings empty, arrays and lists empty, UnityEvents and [Serializable] classes created)
        internal static void FillSerializedDefaults(Component c)
        {
            for (Type t = c.GetType(); t != null && !IsCoreBase(t) && !IsStub(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
#pragma warning disable SYSLIB0050
                    if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsInitOnly) continue;
#pragma warning restore SYSLIB0050
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    Type ft = f.FieldType;
                    // Only the component's own fields are filled here. Fields inside a newly
                    // created [Serializable] instance keep whatever their initialisers give, so a
                    // string in it can stay null. Unity's serialiser fills such nested fields as
                    // well.
                    if (f.GetValue(c) != null || !IsSerializable(ft, true) || typeof(Object).IsAssignableFrom(ft)) continue;
                    if (ft == typeof(string)) f.SetValue(c, "");
                    else if (ft.IsArray) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsClass && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                        f.SetValue(c, Activator.CreateInstance(ft, true));
                }
            }
        }

        static bool IsSerializable(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return allowCollection && t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), false);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return allowCollection && IsSerializable(t.GetGenericArguments()[0], false);
            if (t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            if (IsStub(t)) return true;   // Unity's own value types and serialisable classes (UnityEvent, ...)
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static object CloneValue(object v, Context ctx, int depth, bool stub)
        {
            // A null field stays null in the clone. For a serialised field of the game's types,
            // Unity's Instantiate gives an empty string, array or list, or a new instance of a
            // [Serializable] class, instead of null; Object references stay null there too.
            if (v == null) return null;
            var o = v as Object;
            if (!ReferenceEquals(o, null))
            {
                Object r;
                return ctx.map.TryGetValue(o, out r) ? r : o;
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate || t.IsPointer) return v;
            if (depth >= MaxDepth) return t.IsValueType ? v : null;
            object done;
            if (!t.IsValueType && ctx.copies.TryGetValue(v, out done)) return done;

            var arr = v as Array;
            if (arr != null)
            {
                if (arr.Rank != 1) return v;
                Array na = Array.CreateInstance(t.GetElementType(), arr.Length);
                ctx.copies[v] = na;
                for (int i = 0; i < arr.Length; i++) na.SetValue(CloneValue(arr.GetValue(i), ctx, depth + 1, stub), i);
                return na;
            }
            if (t.IsGenericType)
            {
                Type def = t.GetGenericTypeDefinition();
                if (def == typeof(List<>))
                {
                    var nl = (IList)Activator.CreateInstance(t);
                    ctx.copies[v] = nl;
                    foreach (object e in (IList)v) nl.Add(CloneValue(e, ctx, depth + 1, stub));
                    return nl;
                }
                if (!stub) { /* the game's other generic collections are not serialised */ }
                else if (def == typeof(Dictionary<,>))
                {
                    var nd = (IDictionary)Activator.CreateInstance(t);
                    ctx.copies[v] = nd;
                    foreach (DictionaryEntry e in (IDictionary)v) nd[CloneValue(e.Key, ctx, depth + 1, stub)] = CloneValue(e.Value, ctx, depth + 1, stub);
                    return nd;
                }
                else if (def == typeof(HashSet<>) || def == typeof(Queue<>) || def == typeof(Stack<>))
                {
                    var items = new List<object>();
                    foreach (object e in (IEnumerable)v) items.Add(CloneValue(e, ctx, depth + 1, stub));
                    if (def == typeof(Stack<>)) items.Reverse();
                    Type elem = t.GetGenericArguments()[0];
                    var typed = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elem));
                    foreach (object e in items) typed.Add(e);
                    object nc = Activator.CreateInstance(t, typed);
                    ctx.copies[v] = nc;
                    return nc;
                }
            }
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return v;
            // [Serializable] classes and structs are copied deep (for the game's fields also Unity's own serialisable
            // classes such as UnityEvent); other helper objects of a stand-in are shared
            bool deep = t.IsDefined(typeof(SerializableAttribute), false) || (!stub && IsStub(t));
            if (!deep) return v;
            if (t.IsValueType)
            {
                if (IsStub(t)) return v;   // Vector3, Color, ... hold no references
                object box = v;            // already a boxed copy
                CopyFields(v, box, ctx, depth + 1);
                return box;
            }
            // Create uses the runtime type, so a subclass instance in a base-typed field stays a
            // subclass. An object reached twice is found in ctx.copies, so it is copied once and
            // stays shared, cycles included. Unity's serialiser writes [Serializable] classes
            // inline by the field's declared type, which gives separate copies and drops the
            // subclass.
            object copy = Create(t);
            ctx.copies[v] = copy;
            CopyFields(v, copy, ctx, depth + 1);
            return copy;
        }
    }
}
