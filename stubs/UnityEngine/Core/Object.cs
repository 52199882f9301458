// Stand-in for Unity's UnityEngine.Object: names, Unity's "fake null" after Destroy, Destroy/DestroyImmediate,
// Instantiate (a copy of an object with its components and children), FindObjectOfType(s).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        int instanceId = System.Threading.Interlocked.Increment(ref nextId);
        string objectName;
        internal bool destroyed;
        internal bool destroyPending;

        void ResetIdentity()
        {
            instanceId = System.Threading.Interlocked.Increment(ref nextId);
            destroyed = false;
            destroyPending = false;
        }

        public virtual string name
        {
            get { return objectName ?? ""; }
            set { objectName = value; }
        }

        static bool IsDead(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool aDead = IsDead(a), bDead = IsDead(b);
            if (aDead || bDead) return aDead && bDead;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !IsDead(o); }

        public override bool Equals(object other)
        {
            // equal to null once destroyed; otherwise only to itself (lists and dictionaries keep working)
            if (other == null) return destroyed;
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode() { return instanceId; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        // ---- destruction ----

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (IsDead(obj) || obj.destroyPending) return;
            obj.destroyPending = true;
            PlayerLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }

        /// <summary>
        /// allowDestroyingAssets is ignored in this stub, so any live object is destroyed. Unity
        /// refuses to destroy assets unless this argument is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsDead(obj)) return;
            obj.DestroyNow();
        }

        internal virtual void DestroyNow() { destroyed = true; }

        /// <summary>
        /// Does nothing in this stub. In Unity it keeps the object alive when a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        // ---- instantiation ----

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)CloneObject(original, null, false, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)CloneObject(original, parent, false, null);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)CloneObject(original, parent, worldPositionStays, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)CloneObject(original, null, false, (position, rotation));
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)CloneObject(original, parent, false, (position, rotation));
        }

        public static Object Instantiate(Object original) { return CloneObject(original, null, false, null); }

        public static Object Instantiate(Object original, Transform parent) { return CloneObject(original, parent, false, null); }

        static Object CloneObject(Object original, Transform parent, bool worldPositionStays, (Vector3, Quaternion)? pose)
        {
            if (IsDead(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                // ScriptableObject, Material, Texture...: a copy of its serialized state.
                Object copy;
                if (original is Material material) copy = new Material(material);
                else if (original.GetType().Assembly == typeof(Object).Assembly) copy = (Object)original.MemberwiseClone();
                else
                {
                    copy = (Object)Activator.CreateInstance(original.GetType(), true);
                    var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                    ObjectCloner.CopyFields(original, copy, map, original.GetType(), typeof(Object));
                }
                copy.name = original.name + "(Clone)";
                copy.ResetIdentity();
                return copy;
            }

            var mapping = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone = ObjectCloner.CloneHierarchy(sourceGo, mapping);
            clone.name = sourceGo.name + "(Clone)";
            ObjectCloner.CopyAllComponentState(mapping);

            if (pose.HasValue)
            {
                clone.transform.SetParentInternal(parent, false, false);
                clone.transform.position = pose.Value.Item1;
                clone.transform.rotation = pose.Value.Item2;
            }
            else if (parent != null)
            {
                if (worldPositionStays)
                {
                    Vector3 p = sourceGo.transform.position; Quaternion r = sourceGo.transform.rotation;
                    clone.transform.SetParentInternal(parent, false, false);
                    clone.transform.position = p; clone.transform.rotation = r;
                }
                else clone.transform.SetParentInternal(parent, false, false);
            }

            // The copy is born now: Awake/OnEnable for its behaviours if it is active in the hierarchy.
            clone.AfterCreated();
            if (original is Component comp) return (Object)mapping[comp];
            return clone;
        }

        // ---- finding ----

        public static T FindObjectOfType<T>() where T : Object { return FindObjectOfType<T>(false); }

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object
        {
            return FindObjectsOfType<T>(includeInactive).FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType<T>(false); }

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var found = new List<T>();
            foreach (var go in GameObject.AllLive())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (go is T g) found.Add(g);
                foreach (var c in go.components)
                {
                    if (c.destroyed || !(c is T t)) continue;
                    if (!includeInactive && c is Behaviour b && !b.enabled) continue;
                    found.Add(t);
                }
            }
            return found.ToArray();
        }
    }

    // Copies a GameObject tree and the serialized fields of its components, remapping references inside the tree.
    internal static class ObjectCloner
    {
        // [NonSerialized] fields and [Serializable] types, read from the metadata flags
        internal static bool IsNonSerialized(FieldInfo f) { return ((int)f.Attributes & 0x0080) != 0; }
        internal static bool IsSerializableType(Type t) { return ((int)t.Attributes & 0x2000) != 0; }

        internal static GameObject CloneHierarchy(GameObject source, Dictionary<object, object> map)
        {
            var clone = new GameObject(source.name, true);
            clone.activeSelfState = source.activeSelf;
            clone.tag = source.tag;
            clone.layer = source.layer;
            map[source] = clone;
            // transform kind must match before children are attached
            if (source.transform is RectTransform && !(clone.transform is RectTransform)) clone.ReplaceTransformWithRect();
            map[source.transform] = clone.transform;
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var cc = clone.AddComponentSilently(c.GetType(), false);
                map[c] = cc;
            }
            foreach (Transform child in source.transform)
            {
                var childClone = CloneHierarchy(child.gameObject, map);
                childClone.transform.SetParentInternal(clone.transform, false, false);
            }
            return clone;
        }

        internal static void CopyAllComponentState(Dictionary<object, object> map)
        {
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Transform st) ((Transform)pair.Value).CopyLocalState(st);
                else if (pair.Key is Component sc)
                {
                    CopyFields(sc, pair.Value, map, sc.GetType(), typeof(Component));
                    if (sc is Behaviour sb) ((Behaviour)pair.Value).enabledState = sb.enabledState;
                }
            }
        }

        static readonly HashSet<Type> EngineBases = new HashSet<Type>
        {
            typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject)
        };

        // Copies the fields that Unity would serialize (public or [SerializeField], not [NonSerialized]) of the game's
        // types; the stand-in types (this assembly) keep all their fields, as they are the engine's own state.
        internal static void CopyFields(object source, object target, Dictionary<object, object> map, Type type, Type stopAt)
        {
            for (Type t = type; t != null && t != stopAt && !EngineBases.Contains(t); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || ObjectCloner.IsNonSerialized(f)) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (engineType)
                    {
                        object v = f.GetValue(source);
                        f.SetValue(target, Serializable(v) ? CopyValue(v, map, 0) : v);
                        continue;
                    }
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    object value = f.GetValue(source);
                    // what Unity can't serialize (dictionaries, interfaces, plain classes) keeps the new object's own value
                    if (value != null && !Serializable(value)) continue;
                    f.SetValue(target, CopyValue(value, map, 0));
                }
            }
        }

        static bool Serializable(object value)
        {
            if (value == null || value is Object || value is string || value is Events.UnityEventBase) return true;
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum) return true;
            if (t.IsValueType) return t.Assembly == typeof(Object).Assembly || ObjectCloner.IsSerializableType(t);
            if (t.IsArray) return t.GetArrayRank() == 1;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return true;
            return ObjectCloner.IsSerializableType(t) && !(value is IEnumerable) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
        }

        static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            if (value == null) return null;
            if (value is Object uo) return map.TryGetValue(uo, out var mapped) ? mapped : uo;
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || t.IsValueType) return value;
            if (depth > 10) return null;
            // A UnityEvent field comes out as a fresh empty event, so listeners on the original
            // are not carried over. Unity's Instantiate copies the persistent listeners of a
            // serialized UnityEvent.
            if (value is Events.UnityEventBase) return Activator.CreateInstance(t, true);
            if (value is Array arr)
            {
                var copy = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)value) list.Add(CopyValue(item, map, depth + 1));
                return list;
            }
            if (!Serializable(value)) return value;
            var obj = Activator.CreateInstance(t, true);
            for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
                foreach (var f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || ObjectCloner.IsNonSerialized(f) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    object v = f.GetValue(value);
                    if (v != null && !Serializable(v)) continue;
                    f.SetValue(obj, CopyValue(v, map, depth + 1));
                }
            return obj;
        }
    }
}
