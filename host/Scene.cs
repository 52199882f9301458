// The scene, built in code: what Unity's "Main" scene holds for the game, found by reflection over the game assembly.
// One GameObject named after its class for each model (IModel), controller (…Controller), view (UIView) and singleton
// (a static Instance of its own type) of the game, plus ModelsInitializer and the behaviours models and controllers
// name in their fields; classes marked as tests or developer tools are left out. Fields are filled as the scene
// fills them (see Fill), the objects activated (Awake, OnEnable), and every view but SplashView hidden.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Meldaren.Models;
using Photon.Pun;
using TMPro;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Meldaren.Host
{
    public class Scene
    {
        public static readonly Assembly Game = typeof(IModel).Assembly;

        // Classes the code marks as tests or developer tools: not in the player's scene.
        static readonly Regex DeveloperOnly = new Regex(@"Test(?=[A-Z_.]|$)|Debug|Developer|SROptions|Cheat");

        // Scene references whose name does not follow the class name (field name → object name).
        // SplashView's PlayNewGameView is the registered home: HomeRegisteredView opens the inbox when it comes from "SplashView".
        static readonly Dictionary<string, string> Wiring = new Dictionary<string, string>
        {
            ["PlayNewGameView"] = "HomeRegisteredView",
        };

        // Components the scene puts beside a class on its object, which the code finds there.
        static readonly Dictionary<string, Type[]> Beside = new Dictionary<string, Type[]>
        {
            ["RpcDispatcher"] = new[] { typeof(PhotonView) },  // PUN runs an RPC on the components of its PhotonView's object
            ["VoiceModel"] = new[] { typeof(Photon.Voice.Unity.Recorder), typeof(Photon.Voice.Unity.WebRtcAudioDsp) },  // GetComponent<WebRtcAudioDsp>()
            ["HomeRegisteredView"] = new[] { typeof(UDVP.BuildString) },  // GetComponentInChildren<BuildString>()
        };

        public readonly Dictionary<Type, Component> Objects = new Dictionary<Type, Component>();
        public readonly List<UIView> Views = new List<UIView>();
        readonly List<GameObject> roots = new List<GameObject>();

        // Builds the scene for a device: MELDAREN_DEVICE is set before anything of Unity's stand-in is touched.
        public static Scene Build(string device = "tv")
        {
            Environment.SetEnvironmentVariable("MELDAREN_DEVICE", device);
            var scene = new Scene();
            scene.Create();
            return scene;
        }

        public T Get<T>() where T : Component => Objects.TryGetValue(typeof(T), out var c) ? (T)c : null;

        public UIView View(string name) => Views.FirstOrDefault(v => string.Equals(v.name, name, StringComparison.OrdinalIgnoreCase));

        public IEnumerable<UIView> VisibleViews => Views.Where(v => v != null && v.IsVisible);

        void Create()
        {
            var types = Game.GetTypes()
                .Where(t => typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition)
                .Where(t => Kind(t) < 4 && !DeveloperOnly.IsMatch(t.FullName))
                .OrderBy(t => Kind(t)).ThenBy(t => t.FullName, StringComparer.Ordinal).ToList();
            types.AddRange(Shared(types));

            CallRuntimeInitializers(before: true);
            roots.Add(new GameObject("EventSystem", typeof(EventSystem)));

            // Objects first, inactive, so that every field can point at any of them before Awake runs.
            foreach (var type in types)
            {
                var go = new GameObject(type.Name);
                go.SetActive(false);
                if (typeof(UIView).IsAssignableFrom(type)) go.AddComponent<RectTransform>();
                roots.Add(go);
                Objects[type] = Add(go, type);
                foreach (var beside in Beside.TryGetValue(type.Name, out var extra) ? extra : Type.EmptyTypes)
                    Add(go, beside);
                if (Objects[type] is UIView view) Views.Add(view);
            }
            foreach (var component in Objects.Values.ToList())
                Fill(component, 0);

            var initializer = Objects.Values.OfType<ModelsInitializer>().FirstOrDefault();
            if (initializer != null)
                initializer.Models = Objects.Values.Where(c => c is IModel).Select(c => c.gameObject).ToList();

            // Awake/OnEnable of everything, then the views the player does not see yet are hidden.
            foreach (var component in Objects.Values)
                component.gameObject.SetActive(true);
            foreach (var view in Views)
                if (view.name != "SplashView") view.gameObject.SetActive(false);

            CallRuntimeInitializers(before: false);
        }

        // 0 model, 1 controller, 2 singleton, 3 view, 4 not in the scene.
        static int Kind(Type t)
        {
            if (typeof(IModel).IsAssignableFrom(t) || t == typeof(ModelsInitializer)) return 0;
            if (t.Name.EndsWith("Controller")) return 1;
            if (typeof(UIView).IsAssignableFrom(t)) return 3;
            var instance = (MemberInfo)t.GetField("Instance", BindingFlags.Public | BindingFlags.Static)
                           ?? t.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static);
            if (instance is FieldInfo f && f.FieldType == t || instance is PropertyInfo p && p.PropertyType == t) return 2;
            return 4;
        }

        // The game's other behaviours that models and controllers name in their fields (RpcDispatcher, QuestionsModel …):
        // objects the scene holds once, beside them.
        static IEnumerable<Type> Shared(List<Type> types) => types
            .Where(t => !typeof(UIView).IsAssignableFrom(t))
            .SelectMany(t => SerializedFields(t).Select(f => f.FieldType))
            .Where(ft => ft.Assembly == Game && typeof(MonoBehaviour).IsAssignableFrom(ft) && !ft.IsAbstract && !types.Contains(ft)
                         && !DeveloperOnly.IsMatch(ft.FullName))
            .Distinct().OrderBy(t => t.FullName, StringComparer.Ordinal).ToList();

        // AddComponent with the components a [RequireComponent] asks for.
        static Component Add(GameObject go, Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && go.GetComponent(t) == null) go.AddComponent(t);
            return go.GetComponent(type) ?? go.AddComponent(type);
        }

        // Fills the fields Unity serializes (public or [SerializeField]) as a scene would: a component field gets the
        // one the scene puts beside it (Beside), else the scene object of that type, else a new child carrying a
        // component of that type; a GameObject field gets a child.
        void Fill(Component component, int depth)
        {
            foreach (var field in SerializedFields(component.GetType()))
            {
                var type = field.FieldType;
                if (IsSet(field.GetValue(component))) continue;

                object value = Empty(type, 0);
                if (value != null) { }
                else if (type == typeof(GameObject))
                    value = Child(component, field.Name);
                else if (typeof(Component).IsAssignableFrom(type))
                    value = (Beside.Values.Any(b => b.Contains(type)) ? component.GetComponent(type) : null)
                            ?? SceneObject(type, field.Name, out bool inScene)
                            ?? (inScene ? null : NewChild(component, field.Name, type, depth));

                if (value != null) field.SetValue(component, value);
                if (value is UISegue segue) segue.targetView = SegueTarget(field.Name);
            }
        }

        static bool IsSet(object value) => value is Object o ? o != null : value != null;

        // What Unity's serializer never leaves null: "" for a string, an empty list or array, a new object of the
        // game's (or Unity's) [Serializable] classes; and the assets the scene names: a new empty ScriptableObject
        // or AudioMixer. Else null.
        static object Empty(Type type, int depth)
        {
            object value = null;
            if (type == typeof(string)) return "";
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            if (type == typeof(UnityEngine.Audio.AudioMixer)) return new UnityEngine.Audio.AudioMixer();
            if (depth > 4) return null;
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract) value = ScriptableObject.CreateInstance(type);
            else if ((type.Assembly == Game || type.Assembly == typeof(Object).Assembly) && type.IsClass && type.IsSerializable
                     && !type.IsAbstract && !typeof(Delegate).IsAssignableFrom(type) && !typeof(Object).IsAssignableFrom(type)
                     && type.GetConstructor(Type.EmptyTypes) != null)
                value = Activator.CreateInstance(type);
            if (value != null)
                foreach (var field in SerializedFields(type))
                    if (!IsSet(field.GetValue(value)) && Empty(field.FieldType, depth + 1) is object inner) field.SetValue(value, inner);
            return value;
        }

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized && !f.IsInitOnly)
                        yield return f;
        }

        // The scene object for a field: the one its name picks (XView for X too), else the one of exactly its type,
        // else the only one of its type. Null when none exists (a child is made) or when several fit and the name
        // picks none (a reference the code sets at run time: BackView, targetView …).
        Component SceneObject(Type type, string fieldName, out bool found)
        {
            var candidates = Objects.Values.Where(type.IsInstanceOfType).ToList();
            found = candidates.Count > 0;
            var names = new[] { fieldName, fieldName + "View" }.Select(n => Wiring.TryGetValue(n, out var wired) ? wired : n);
            return names.Select(n => candidates.FirstOrDefault(c => string.Equals(c.name, n, StringComparison.OrdinalIgnoreCase)))
                        .FirstOrDefault(c => c != null)
                   ?? (Objects.TryGetValue(type, out var exact) ? exact : null)
                   ?? (candidates.Count == 1 ? candidates[0] : null);
        }

        // segueToX / SegueToXView / SeguetoX → the view XView (or X), else the one view named X… or …XView
        // (segueToJoinGameView → JoinGameOverlayView, SegueToQuizBombView → BonusQuizBombView); the others
        // (SegueBack, NextViewSegue …) get their target at run time.
        UIView SegueTarget(string fieldName)
        {
            var m = Regex.Match(fieldName, "^segue_?to_?(.+?)(View)?$", RegexOptions.IgnoreCase);
            if (!m.Success) return null;
            var x = m.Groups[1].Value;
            if (SceneObject(typeof(UIView), x, out _) is UIView view) return view;
            var near = Views.Where(v => v.name.StartsWith(x, StringComparison.OrdinalIgnoreCase)
                                        || v.name.EndsWith(x + "View", StringComparison.OrdinalIgnoreCase)).ToList();
            return near.Count == 1 ? near[0] : null;
        }

        Component NewChild(Component parent, string name, Type type, int depth)
        {
            if (type.IsAbstract || type.IsGenericTypeDefinition || type == typeof(Component) || depth > 3) return null;
            if (typeof(Transform).IsAssignableFrom(type))
            {
                var go = Child(parent, name);
                return type == typeof(RectTransform) ? go.GetComponent<RectTransform>() ?? go.AddComponent<RectTransform>() : go.transform;
            }
            var child = Add(Child(parent, name), type);
            if (type.Assembly == Game) Fill(child, depth + 1);
            return child;
        }

        // Under a view (a RectTransform on a canvas) every object is a RectTransform, as in Unity's UI.
        static GameObject Child(Component parent, string name)
        {
            var go = new GameObject(name);
            if (parent.transform is RectTransform) go.AddComponent<RectTransform>();
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        // [RuntimeInitializeOnLoadMethod] statics: Unity calls them around the first scene load.
        static void CallRuntimeInitializers(bool before)
        {
            foreach (var method in Game.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
            {
                var attribute = method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                if (attribute == null || (attribute.loadType != RuntimeInitializeLoadType.AfterSceneLoad) != before) continue;
                try { method.Invoke(null, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
        }

        // Shows a view the way UISegue does: the source hidden, the view activated, ViewWillAppear(source), ViewAppeared.
        public void Show(UIView view, UIView source = null)
        {
            if (source != null)
            {
                source.ViewWillDissappear();
                source.gameObject.SetActive(false);
                source.ViewDisappeared();
            }
            view.gameObject.SetActive(true);
            view.ViewWillAppear(source);
            view.ViewAppeared();
        }

        // A tap, one line: "View.Method args" calls the view's public method as its button would;
        // "View.field text" types the text into that input field. Returns what went wrong, or null.
        public string Tap(string line)
        {
            var m = Regex.Match(line.Trim(), @"^(\w+)\.(\w+)\s*(.*)$");
            if (!m.Success) return "say View.Method args or View.field text";
            var view = View(m.Groups[1].Value);
            if (view == null) return "no view " + m.Groups[1].Value;
            string member = m.Groups[2].Value, rest = m.Groups[3].Value;

            var field = SerializedFields(view.GetType()).FirstOrDefault(f => string.Equals(f.Name, member, StringComparison.OrdinalIgnoreCase));
            if (field != null)
            {
                switch (field.GetValue(view))
                {
                    case TMP_InputField tmp:
                        tmp.onSelect.Invoke(tmp.text); tmp.text = rest; tmp.onEndEdit.Invoke(rest); tmp.onDeselect.Invoke(rest);
                        return null;
                    case InputField input:
                        input.text = rest; input.onEndEdit.Invoke(rest);
                        return null;
                }
                return member + " is not an input field";
            }

            var args = rest.Length == 0 ? new string[0] : rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            foreach (var method in view.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                         .Where(x => string.Equals(x.Name, member, StringComparison.OrdinalIgnoreCase)))
            {
                var parameters = method.GetParameters();
                if (parameters.Length == 1 && parameters[0].ParameterType == typeof(string)) args = new[] { rest };
                if (parameters.Length != args.Length) continue;
                var values = parameters.Select((p, i) => Convert(args[i], p.ParameterType)).ToArray();
                try { method.Invoke(view, values); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                return null;
            }
            return $"no public {member} with {args.Length} argument(s) on {view.name}";
        }

        static object Convert(string text, Type type)
        {
            if (type.IsEnum) return Enum.Parse(type, text, true);
            return System.Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        // The visible views and the texts they show (active TMP_Text/Text under each).
        public string Screen()
        {
            var s = new StringBuilder();
            foreach (var view in VisibleViews)
            {
                s.AppendLine("[" + view.name + "]");
                foreach (var text in view.GetComponentsInChildren<Component>(false))
                {
                    var shown = text is TMP_Text tmp ? tmp.text : text is Text t ? t.text : null;
                    if (!string.IsNullOrWhiteSpace(shown)) s.AppendLine("  " + text.name + ": " + shown);
                }
            }
            return s.ToString();
        }

        // Removes what this scene made (tests build one scene after another in one process).
        public void Destroy()
        {
            foreach (var go in roots)
                if (go != null) Object.DestroyImmediate(go);
        }
    }
}
