// Stand-in for Unity's UnityEngine.GameObject: a named node with components and a Transform, activation
// (activeSelf/activeInHierarchy with Awake/OnEnable/OnDisable), component lookup and GameObject.Find.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        static readonly List<GameObject> live = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfState = true;
        Transform transformComponent;

        /// <summary>
        /// This is a plain field, so any string is accepted. In Unity tag is a property whose
        /// setter throws for a tag that is not defined in the project.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, true)
        {
            AfterCreated();
        }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (var t in components) AddComponentSilently(t);
            AfterCreated();
        }

        internal GameObject(string name, bool bare)
        {
            this.name = name;
            transformComponent = new Transform();
            transformComponent.gameObjectRef = this;
            components.Add(transformComponent);
            lock (live) live.Add(this);
        }

        internal static List<GameObject> AllLive() { lock (live) return live.Where(g => !g.destroyed).ToList(); }

        public Transform transform { get { return transformComponent; } }
        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return activeSelfState; } }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed) return false;
                for (Transform t = transformComponent; t != null; t = t.parent)
                    if (!t.gameObject.activeSelfState) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (destroyed || value == activeSelfState) return;
            bool was = activeInHierarchy;
            activeSelfState = value;
            bool now = activeInHierarchy;
            if (!was && now) ActivateTree();
            else if (was && !now) DeactivateTree();
        }

        // ---- lifecycle ----

        internal void AfterCreated()
        {
            if (activeInHierarchy) ActivateTree();
        }

        internal void ActivateTree()
        {
            foreach (var c in components.ToArray())
            {
                if (!activeInHierarchy) return;
                if (c is MonoBehaviour mb && !mb.destroyed) mb.BecameActive();
            }
            foreach (Transform child in transformComponent.children.ToArray())
                if (child.gameObject.activeSelfState && activeInHierarchy) child.gameObject.ActivateTree();
        }

        internal void DeactivateTree()
        {
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed) mb.BecameInactive();
            foreach (Transform child in transformComponent.children.ToArray())
                if (child.gameObject.activeSelfState) child.gameObject.DeactivateTree();
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (activeInHierarchy) DeactivateTree();
            DestroyTree();
            transformComponent.SetParentInternal(null, false, false);
        }

        void DestroyTree()
        {
            foreach (Transform child in transformComponent.children.ToArray()) child.gameObject.DestroyTree();
            foreach (var c in components.ToArray())
            {
                if (c is MonoBehaviour mb) mb.Destroyed();
                c.destroyed = true;
            }
            destroyed = true;
            lock (live) live.Remove(this);
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            if (destroyed) return null;
            var c = AddComponentSilently(type);
            if (c is MonoBehaviour mb && activeInHierarchy) mb.BecameActive();
            return c;
        }

        internal Component AddComponentSilently(Type type) { return AddComponentSilently(type, true); }

        internal Component AddComponentSilently(Type type, bool addRequired)
        {
            if (type == typeof(Transform)) return transformComponent;
            if (type == typeof(RectTransform))
            {
                if (!(transformComponent is RectTransform)) ReplaceTransformWithRect();
                return transformComponent;
            }
            if (addRequired)
            {
                foreach (var req in type.GetCustomAttributes<RequireComponent>(true))
                    foreach (var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                        if (rt != null && GetComponent(rt) == null && !rt.IsAbstract) AddComponent(rt);
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObjectRef = this;
            components.Add(c);
            if (c is MonoBehaviour m) PlayerLoop.Register(m);
            return c;
        }

        internal void ReplaceTransformWithRect()
        {
            var old = transformComponent;
            var rt = new RectTransform();
            rt.gameObjectRef = this;
            rt.TakeOver(old);
            transformComponent = rt;
            components[0] = rt;
            old.destroyed = true;
        }

        internal void RemoveComponent(Component c) { components.Remove(c); }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (!c.destroyed && c is T t) return t;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            return components.Where(c => !c.destroyed).OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (var c in go.components) if (!c.destroyed && c is T t) found.Add(t);
            foreach (Transform child in go.transformComponent.children) Collect(child.gameObject, includeInactive, found);
        }

        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = transformComponent; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        /// <summary>
        /// A component without the method is skipped silently. Unity's SendMessage with this
        /// signature uses SendMessageOptions.RequireReceiver and logs an error when no component
        /// has the method.
        /// </summary>
        public void SendMessage(string methodName, object value = null)
        {
            foreach (var c in components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.destroyed) continue;
                var m = MessageCache.FindAny(c.GetType(), methodName);
                if (m == null) continue;
                var ps = m.GetParameters();
                MessageCache.Call(c, m, ps.Length == 0 ? null : new[] { value });
            }
        }

        // Finds an active object by name, or by a path "A/B/C" from a root object.
        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                var parts = name.Trim('/').Split('/');
                foreach (var root in AllLive().Where(g => g.transformComponent.parent == null && g.name == parts[0] && g.activeInHierarchy))
                {
                    var t = root.transformComponent;
                    for (int i = 1; i < parts.Length && t != null; i++) t = t.Find(parts[i]);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return AllLive().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
    }
}
