// Stand-in for Unity's JsonUtility (fields only: public ones and [SerializeField] ones, as Unity's serializer),
// UnityEngine.Diagnostics.Utils, UnityEngine.Assertions.Assert, and placeholders for namespaces the game only
// imports (Profiling, Rendering, TextCore, UIElements).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        sealed class UnityFieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                // base class fields first, each class's fields in declaration order, as Unity writes them
                var members = new List<MemberInfo>();
                for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
                {
                    var own = new List<MemberInfo>();
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (ObjectCloner.IsNonSerialized(f) || f.IsInitOnly) continue;
                        if (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null) own.Add(f);
                    }
                    members.InsertRange(0, own.OrderBy(m => m.MetadataToken));
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                return p;
            }
        }

        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldsResolver(),
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var s = JsonSerializer.Create(Settings);
            s.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
            var w = new System.IO.StringWriter();
            s.Serialize(w, obj);
            return w.ToString();
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            return JsonConvert.DeserializeObject(json, type, Settings);
        }

        // Writes the JSON's fields into an existing object (a ScriptableObject or MonoBehaviour too); fields the JSON
        // leaves out keep their values.
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            JsonConvert.PopulateObject(json, objectToOverwrite, Settings);
        }
    }
}

namespace UnityEngine.Diagnostics
{
    public enum ForcedCrashCategory { AccessViolation = 0, FatalError = 1, Abort = 2, PureVirtualFunction = 3 }

    public static class Utils
    {
        // A deliberate crash of the player, as the debug menu asks.
        public static void ForceCrash(ForcedCrashCategory crashCategory)
        {
            Environment.FailFast("ForceCrash: " + crashCategory);
        }
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) { }
    }

    // Unity's player builds strip assertions unless UNITY_ASSERTIONS is set; a failed one here is logged.
    public static class Assert
    {
        static void Fail(string message, string userMessage)
        {
            Debug.LogException(new AssertionException(message, userMessage));
        }

        public static void IsNotNull(object value, string message = null)
        {
            if (value == null || (value is Object o && o == null)) Fail("Value was Null", message);
        }
    }
}

namespace UnityEngine.Profiling
{
    // Placeholder: the game imports the namespace only.
    public static class Profiler
    {
        public static void BeginSample(string name) { }
        public static void EndSample() { }
    }
}

namespace UnityEngine.Rendering
{
    // Placeholder: the game imports the namespace only.
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}

namespace UnityEngine.TextCore
{
    // Placeholder: the game imports the namespace only.
    public struct FaceInfo
    {
        public string familyName { get; set; }
        public float pointSize { get; set; }
    }
}

namespace UnityEngine.UIElements
{
    // Placeholder: the game imports the namespace only (and also imports UnityEngine.UI, so nothing named
    // Image/Button/Toggle/Slider lives here).
    public class VisualElement
    {
        public string name { get; set; }
    }
}
