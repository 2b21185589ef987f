// Stand-in for UnityEngine (Unity engine): GameObject (components, tag, layer, active state, Find, SendMessage).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        readonly Transform m_Transform;
        string m_Name;
        string m_Tag = "Untagged";
        int m_Layer;
        internal bool m_ActiveSelf = true;
        internal SceneManager.SceneData m_Scene;
        internal bool m_IsPrefabRoot;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            m_Name = name ?? "";
            m_Scene = SceneManager.SceneForNewObjects;
            Component.s_PendingOwner = this;
            try { m_Transform = new Transform(); }
            finally { Component.s_PendingOwner = null; }
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            Engine.s_GameObjects.Add(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal override string GetNameImpl() { return m_Name; }
        internal override void SetNameImpl(string value) { m_Name = value ?? ""; }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }

        public string tag
        {
            get { return m_Tag; }
            // Any string is accepted here, and null or empty becomes "Untagged", whereas Unity
            // throws for a tag that is not defined in the Tag Manager.
            set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }

        /// <summary>
        /// A plain string comparison with no check of the tag list, unlike Unity, which reports an
        /// error for a tag that is not defined.
        /// </summary>
        public bool CompareTag(string tag) { return m_Tag == tag; }

        public int layer
        {
            get { return m_Layer; }
            set
            {
                if (value < 0 || value > 31) { Debug.LogError("A game object can only be in one layer. The layer needs to be in the range [0...31]"); return; }
                m_Layer = value;
            }
        }

        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                return true;
            }
        }

        public bool isStatic { get; set; }

        public Scene scene
        {
            get
            {
                var root = m_Transform.root.gameObject;
                if (root.IsPrefabAsset) return default(Scene);
                return new Scene(root.m_Scene);
            }
        }

        // a prefab asset (Engine.MakePrefab) or a child of one: outside the scene, never gets messages
        internal bool IsPrefabAsset
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                    if (t.m_GameObject.m_IsPrefabRoot) return true;
                return false;
            }
        }

        // active in the scene: gets messages
        internal bool IsLive { get { return !m_Destroyed && activeInHierarchy && !IsPrefabAsset; } }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            m_ActiveSelf = value;
            Engine.RefreshTree(this);
        }

        // ---------------- components ----------------

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            if (m_Destroyed) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract || componentType.IsInterface)
            {
                Debug.LogError("AddComponent asking for invalid type " + componentType);
                return null;
            }
            if (componentType == typeof(Transform)) return m_Transform;
            if (Attribute.IsDefined(componentType, typeof(DisallowMultipleComponent), true) && GetComponent(componentType) != null)
            {
                Debug.LogWarning("The component " + componentType.Name + " can't be added because " + name + " already contains the same component.");
                return null;
            }
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && !req.IsAbstract && !req.IsInterface && GetComponent(req) == null) AddComponent(req);
            }
            Component c = CreateComponent(componentType);
            Cloner.FillSerializedDefaults(c);
            m_Components.Add(c);
            Engine.OnComponentAdded(c);
            return c;
        }

        Component CreateComponent(Type componentType)
        {
            Component c;
            Component.s_PendingOwner = this;
            try { c = (Component)Activator.CreateInstance(componentType, true); }
            catch (System.Reflection.TargetInvocationException e) { throw e.InnerException ?? e; }
            finally { Component.s_PendingOwner = null; }
            c.m_GameObject = this;
            return c;
        }

        // used by Instantiate: no RequireComponent, no messages
        internal Component AddComponentRaw(Type componentType)
        {
            Component c = CreateComponent(componentType);
            m_Components.Add(c);
            if (c is MonoBehaviour) Engine.s_Behaviours.Add((MonoBehaviour)c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
                if (c is T && !c.m_Destroyed) return (T)(object)c;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in m_Components)
                if (c is T && !c.m_Destroyed) results.Add((T)(object)c);
        }

        public Component[] GetComponents(Type type)
        {
            var list = new List<Component>();
            foreach (Component c in m_Components)
                if (type.IsInstanceOfType(c) && !c.m_Destroyed) list.Add(c);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            object c = FindInChildren(m_Transform, typeof(T), includeInactive);
            return c == null ? default(T) : (T)c;
        }

        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            return (Component)FindInChildren(m_Transform, type, includeInactive);
        }

        static object FindInChildren(Transform t, Type type, bool includeInactive)
        {
            GameObject go = t.m_GameObject;
            if (!includeInactive && !go.activeInHierarchy) return null;
            foreach (Component c in go.m_Components)
                if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
            foreach (Transform child in t.m_Children.ToArray())
            {
                object r = FindInChildren(child, type, includeInactive);
                if (r != null) return r;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            var found = new List<object>();
            CollectInChildren(m_Transform, typeof(T), includeInactive, found);
            foreach (object o in found) results.Add((T)o);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var found = new List<object>();
            CollectInChildren(m_Transform, type, includeInactive, found);
            var r = new Component[found.Count];
            for (int i = 0; i < r.Length; i++) r[i] = (Component)found[i];
            return r;
        }

        static void CollectInChildren(Transform t, Type type, bool includeInactive, List<object> found)
        {
            GameObject go = t.m_GameObject;
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (Component c in go.m_Components)
                if (type.IsInstanceOfType(c) && !c.m_Destroyed) found.Add(c);
            foreach (Transform child in t.m_Children.ToArray()) CollectInChildren(child, type, includeInactive, found);
        }

        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            Component c = GetComponentInParent(typeof(T), includeInactive);
            return c == null ? default(T) : (T)(object)c;
        }

        public Component GetComponentInParent(Type type) { return GetComponentInParent(type, false); }

        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                GameObject go = t.m_GameObject;
                if (!includeInactive && !go.activeInHierarchy) continue;
                foreach (Component c in go.m_Components)
                    if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
            }
            return null;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                GameObject go = t.m_GameObject;
                if (!includeInactive && !go.activeInHierarchy) continue;
                foreach (Component c in go.m_Components)
                    if (c is T && !c.m_Destroyed) list.Add((T)(object)c);
            }
            return list.ToArray();
        }

        // ---------------- messages ----------------

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!SendMessageToComponents(this, methodName, value, true) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool any = false;
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
                any |= SendMessageToComponents(t.m_GameObject, methodName, value, true);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool any = Broadcast(m_Transform, methodName, parameter);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }

        static bool Broadcast(Transform t, string methodName, object parameter)
        {
            bool any = SendMessageToComponents(t.m_GameObject, methodName, parameter, true);
            foreach (Transform c in t.m_Children.ToArray()) any |= Broadcast(c, methodName, parameter);
            return any;
        }

        /// <summary>Calls methodName (found by reflection, private too) on every MonoBehaviour of an active GameObject,
        /// disabled ones too, as Unity's SendMessage does; the value is passed when the method takes one parameter.
        /// Returns true when some component had the method.</summary>
        public static bool SendMessageToComponents(GameObject go, string methodName, object value, bool hasValue)
        {
            if (ReferenceEquals(go, null) || !go.IsLive) return false;
            bool any = false;
            foreach (Component c in go.m_Components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (ReferenceEquals(mb, null) || mb.m_Destroyed) continue;
                if (Engine.CallMessage(mb, methodName, value, hasValue)) any = true;
            }
            return any;
        }

        // ---------------- static finds ----------------

        /// <summary>An active GameObject by name, or by path "a/b/c" (a leading '/' means a root object).</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.IndexOf('/') < 0)
            {
                foreach (GameObject go in Engine.s_GameObjects.ToArray())
                    if (go.m_Name == name && go.IsLive) return go;
                return null;
            }
            bool rootOnly = name[0] == '/';
            string path = rootOnly ? name.Substring(1) : name;
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            string rest = slash < 0 ? null : path.Substring(slash + 1);
            foreach (GameObject go in Engine.s_GameObjects.ToArray())
            {
                if (go.m_Name != first || go.m_Destroyed || go.IsPrefabAsset) continue;
                if (rootOnly && go.m_Transform.m_Parent != null) continue;
                Transform t = rest == null ? go.m_Transform : go.m_Transform.Find(rest);
                if (t != null && t.m_GameObject.IsLive) return t.m_GameObject;
            }
            return null;
        }
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException() { }
        public MissingReferenceException(string message) : base(message) { }
    }

    public class MissingComponentException : Exception
    {
        public MissingComponentException() { }
        public MissingComponentException(string message) : base(message) { }
    }
}
