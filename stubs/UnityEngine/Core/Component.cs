// Stand-in for Unity's Component, Behaviour and MonoBehaviour: the component side of GameObject, enabled state,
// Unity messages (found by reflection, private ones too), coroutines and Invoke timers run by the PlayerLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject gameObjectRef;

        public GameObject gameObject { get { return gameObjectRef; } }
        public Transform transform { get { return gameObjectRef?.transform; } }

        public override string name
        {
            get { return gameObjectRef != null ? gameObjectRef.name : base.name; }
            set { if (gameObjectRef != null) gameObjectRef.name = value; else base.name = value; }
        }

        public string tag
        {
            get { return gameObjectRef.tag; }
            set { gameObjectRef.tag = value; }
        }

        public T GetComponent<T>() { return gameObjectRef.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObjectRef.GetComponent(type); }
        public T[] GetComponents<T>() { return gameObjectRef.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return gameObjectRef.GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return gameObjectRef.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return gameObjectRef.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObjectRef.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return gameObjectRef.GetComponentInParent<T>(false); }
        public T GetComponentInParent<T>(bool includeInactive) { return gameObjectRef.GetComponentInParent<T>(includeInactive); }

        public void SendMessage(string methodName, object value = null) { gameObjectRef.SendMessage(methodName, value); }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (this is Transform)
            {
                Debug.LogError("Destroying the Transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            if (this is MonoBehaviour mb)
            {
                if (gameObjectRef != null && gameObjectRef.activeInHierarchy) mb.BecameInactive();
                mb.Destroyed();
            }
            destroyed = true;
            gameObjectRef?.RemoveComponent(this);
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledState = true;

        public bool enabled
        {
            get { return enabledState; }
            set
            {
                if (value == enabledState) return;
                enabledState = value;
                if (this is MonoBehaviour mb && gameObjectRef != null && gameObjectRef.activeInHierarchy && mb.awoken && !destroyed)
                {
                    if (value) mb.CallEnable(); else mb.CallDisable();
                }
                if (value && this is Animator animator) animator.PlayDefaultState();  // enabled, it plays its default state
            }
        }

        public bool isActiveAndEnabled
        {
            get { return enabledState && !destroyed && gameObjectRef != null && gameObjectRef.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool enableCalled;
        internal bool started;
        internal readonly List<InvokeTimer> invokes = new List<InvokeTimer>();

        // ---- lifecycle (called by GameObject / PlayerLoop) ----

        internal void BecameActive()
        {
            if (destroyed) return;
            if (!awoken)
            {
                awoken = true;
                MessageCache.Send(this, "Awake");
            }
            if (enabledState && !enableCalled && gameObjectRef.activeInHierarchy && !destroyed) CallEnable();
        }

        internal void BecameInactive()
        {
            if (enableCalled) CallDisable();
            PlayerLoop.StopCoroutinesOf(this);
        }

        internal void CallEnable()
        {
            if (enableCalled) return;
            enableCalled = true;
            MessageCache.Send(this, "OnEnable");
        }

        internal void CallDisable()
        {
            if (!enableCalled) return;
            enableCalled = false;
            MessageCache.Send(this, "OnDisable");
        }

        bool destroying;

        // OnDisable, then OnDestroy while the object still compares alive (as in Unity), then it is gone.
        internal void Destroyed()
        {
            if (destroyed || destroying) return;
            destroying = true;
            if (enableCalled) CallDisable();
            PlayerLoop.StopCoroutinesOf(this);
            lock (invokes) invokes.Clear();
            PlayerLoop.Unregister(this);
            if (awoken) MessageCache.Send(this, "OnDestroy");
            PlayerLoop.StopCoroutinesOf(this);
            destroyed = true;
        }

        // ---- coroutines ----

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (destroyed || gameObjectRef == null || !gameObjectRef.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return PlayerLoop.StartCoroutine(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = MessageCache.FindAny(GetType(), methodName);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            if (destroyed || gameObjectRef == null || !gameObjectRef.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            return PlayerLoop.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(Coroutine routine) { if (routine != null) PlayerLoop.StopCoroutine(routine); }
        public void StopCoroutine(IEnumerator routine) { if (routine != null) PlayerLoop.StopCoroutine(this, routine); }
        public void StopCoroutine(string methodName) { PlayerLoop.StopCoroutine(this, methodName); }
        public void StopAllCoroutines() { PlayerLoop.StopCoroutinesOf(this); }

        // ---- Invoke ----

        public void Invoke(string methodName, float time)
        {
            // Unity invokes only parameterless methods this way; here a one-argument method is
            // found too when no parameterless one exists.
            var m = MessageCache.FindAny(GetType(), methodName);
            if (m == null)
            {
                Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + methodName + " couldn't be called.");
                return;
            }
            lock (invokes) invokes.Add(new InvokeTimer { method = m, due = Time.time + Math.Max(0f, time) });
        }

        public void CancelInvoke() { lock (invokes) invokes.Clear(); }

        public void CancelInvoke(string methodName) { lock (invokes) invokes.RemoveAll(i => i.method.Name == methodName); }

        public bool IsInvoking() { lock (invokes) return invokes.Count > 0; }

        public bool IsInvoking(string methodName) { lock (invokes) return invokes.Any(i => i.method.Name == methodName); }
    }

    internal class InvokeTimer
    {
        public MethodInfo method;
        public float due;
    }

    // Finds Unity messages on a type by name (public or private, declared on the type or a base), cached.
    internal static class MessageCache
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo Find(Type type, string name, params Type[] parameters)
        {
            var key = (type, name, parameters.Length);
            lock (cache)
            {
                if (cache.TryGetValue(key, out var found)) return found;
                MethodInfo result = null;
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    result = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, parameters, null);
                    if (result != null) break;
                }
                cache[key] = result;
                return result;
            }
        }

        // Any instance method of that name taking no or one argument (Invoke, StartCoroutine(string), SendMessage).
        internal static MethodInfo FindAny(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                var ms = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length <= 1).OrderBy(m => m.GetParameters().Length).ToList();
                if (ms.Count > 0) return ms[0];
            }
            return null;
        }

        internal static void Send(MonoBehaviour target, string message)
        {
            var m = Find(target.GetType(), message);
            if (m != null) Call(target, m, null);
        }

        internal static object Call(object target, MethodInfo m, object[] args)
        {
            try
            {
                var r = m.Invoke(target, args);
                // "IEnumerator Start()" and the like run as coroutines, as in Unity.
                if (r is IEnumerator e && target is MonoBehaviour mb && m.ReturnType != typeof(void) && mb.gameObjectRef != null && mb.gameObjectRef.activeInHierarchy)
                    PlayerLoop.StartCoroutine(mb, e, null);
                return r;
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException ?? ex);
                return null;
            }
        }
    }
}
