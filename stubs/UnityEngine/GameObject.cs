// Stand-in for UnityEngine.GameObject: components, activation, tags, find, SendMessage.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool keepOnLoad;
        internal bool inScene = true;   // false for prefabs made by Engine.MakePrefab
        string tagName = "Untagged";

        public Transform transform { get; private set; }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any value is accepted here; Unity only allows layers 0 to 31 and logs an error
        /// otherwise.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted here, and null becomes Untagged; Unity throws when the tag is not
        /// defined in the project.
        /// </summary>
        public string tag { get { return tagName; } set { tagName = value ?? "Untagged"; } }
        public bool activeSelf { get { return activeSelfFlag; } }
        public bool activeInHierarchy { get { return !destroyed && transform.root.gameObject.inScene && ActiveChain; } }
        // active itself and all parents (also inside a prefab, for GetComponent*InChildren/InParent)
        bool ActiveChain
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                    if (!t.gameObject.activeSelfFlag) return false;
                return true;
            }
        }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Engine.objects.Add(this);
        }

        internal void ReplaceTransform(Transform t)
        {
            Transform old = transform;
            t.gameObject = this;
            old.CopyTo(t);
            t.parentT = old.parentT;
            if (old.parentT != null) old.parentT.children[old.parentT.children.IndexOf(old)] = t;
            foreach (Transform c in old.children) { c.parentT = t; t.children.Add(c); }
            components[components.IndexOf(old)] = t;
            transform = t;
            old.destroyed = true;
        }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            activeSelfFlag = value;
            RefreshTree();
        }

        // Sends Awake/OnEnable/OnDisable to behaviours whose active state changed.
        internal void RefreshTree()
        {
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour mb) mb.Refresh();
            foreach (Transform child in transform.children.ToArray())
                child.gameObject.RefreshTree();
        }

        public bool CompareTag(string tag) { return tagName == tag; }

        // ---- components ----
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            if (type == typeof(RectTransform))
            {
                if (!(transform is RectTransform)) ReplaceTransform(new RectTransform());
                return transform;
            }
            if (type == typeof(Transform)) return transform;
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb) mb.Refresh();
            return c;
        }

        internal void RemoveComponent(Component c) { components.Remove(c); }

        static bool Is(Component c, Type type) { return !c.destroyed && type.IsInstanceOfType(c); }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { return components.FirstOrDefault(c => Is(c, type)); }

        IEnumerable<Component> InChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !ActiveChain) yield break;
            foreach (Component c in components.ToArray()) if (Is(c, type)) yield return c;
            foreach (Transform child in transform.children.ToArray())
                foreach (Component c in child.gameObject.InChildren(type, includeInactive)) yield return c;
        }
        IEnumerable<Component> InParent(Type type)
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (t.gameObject.ActiveChain)
                    foreach (Component c in t.gameObject.components.ToArray()) if (Is(c, type)) yield return c;
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)InChildren(typeof(T), includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return InChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public T GetComponentInParent<T>() { return (T)(object)InParent(typeof(T)).FirstOrDefault(); }

        // ---- messages ----
        public void SendMessage(string methodName) { SendMessage(methodName, null); }
        public void SendMessage(string methodName, object value)
        {
            if (!Send(methodName, value)) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        internal bool Send(string methodName, object value)
        {
            bool any = false;
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed) any |= mb.Message(methodName, value);
            return any;
        }

        // ---- find ----
        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (GameObject root in Engine.SceneObjects().Where(g => g.transform.parent == null && g.name == parts[0] && g.activeInHierarchy))
                {
                    Transform t = root.transform.Find(parts[1]);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return Engine.SceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
        public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // An undefined tag finds nothing here; Unity throws for a tag that is not defined in
            // the project.
            return Engine.SceneObjects().Where(g => g.tagName == tag && g.activeInHierarchy).ToArray();
        }
    }
}
