// Stand-in for Unity's UnityEngine.AddressableAssets.Addressables: no asset bundles. InstantiateAsync(key) makes a
// new GameObject named after the key's stem ("UI/NextPlayerIcon.prefab" -> "NextPlayerIcon") carrying the game's
// component of that class name (or "UI" + that name, the game's widget classes), else the one its folder names
// ("Genius/Einstein.prefab" -> UIGenius), if one exists, else a bare object; LoadAssetAsync<T> gives a blank T, a
// ScriptableObject filled from its data file when the game ships one (Assets/<key>.asset.json in the build output).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        private static readonly HashSet<GameObject> instances = new HashSet<GameObject>();
        private static readonly Dictionary<string, Type> componentTypes = new Dictionary<string, Type>();
        private static readonly Dictionary<string, Action<GameObject>> prefabs = new Dictionary<string, Action<GameObject>>();

        // Registers what the project's prefab holds besides its class, by the key's folder or stem (the host does this
        // from its scene tables): it completes each new instance.
        public static void Register(string name, Action<GameObject> prefab) { lock (prefabs) prefabs[name] = prefab; }

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null,
            bool instantiateInWorldSpace = false, bool trackHandle = true)
        {
            string stem = Stem(key);
            return new AsyncOperationHandle<GameObject>(new AddressableOperation<GameObject>(() =>
            {
                var instance = new GameObject(stem);
                if (parent != null)
                    instance.transform.SetParent(parent, instantiateInWorldSpace);
                string folder = Path.GetFileName(Path.GetDirectoryName(key?.ToString().Replace('\\', '/')) ?? "");
                Type type = ComponentType(stem) ?? (folder.Length > 0 ? ComponentType(folder) : null);
                Action<GameObject> prefab;
                lock (prefabs)
                    prefabs.TryGetValue(folder.Length > 0 && prefabs.ContainsKey(folder) ? folder : stem, out prefab);
                instance.SetActive(false);  // whole before it wakes, as an instantiated prefab
                if (type != null)
                    instance.AddComponent(type);
                prefab?.Invoke(instance);
                instance.SetActive(true);
                lock (instances)
                    instances.Add(instance);
                return instance;
            }));
        }

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            string stem = Stem(key);
            return new AsyncOperationHandle<TObject>(new AddressableOperation<TObject>(() => Placeholder<TObject>(stem)));
        }

        // Destroys an object made by InstantiateAsync; false for any other object.
        public static bool ReleaseInstance(GameObject instance)
        {
            lock (instances)
            {
                if (instance is null || !instances.Remove(instance))
                    return false;
            }
            Object.Destroy(instance);
            return true;
        }

        // Invalidates the handle; an instance it made is destroyed with it.
        public static void Release<TObject>(AsyncOperationHandle<TObject> handle)
        {
            AddressableOperation<TObject> operation = handle.Operation;
            if (operation == null || operation.released)
                return;
            operation.released = true;
            if (operation.result is GameObject instance)
                ReleaseInstance(instance);
        }

        private static string Stem(object key)
        {
            string text = key?.ToString() ?? "";
            return Path.GetFileNameWithoutExtension(text.Replace('\\', '/'));
        }

        private static TObject Placeholder<TObject>(string stem)
        {
            Type type = typeof(TObject);
            if (type == typeof(GameObject))
                return (TObject)(object)new GameObject(stem);
            if (typeof(Component).IsAssignableFrom(type))
                return (TObject)(object)new GameObject(stem).AddComponent(type);
            object asset = type == typeof(Material) ? new Material((Shader)null) : Activator.CreateInstance(type, true);
            if (asset is Object unityObject)
                unityObject.name = stem;
            string file = Path.Combine(AppContext.BaseDirectory, "Assets", stem + ".asset.json");
            if (asset is ScriptableObject && File.Exists(file))
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file), asset);
            return (TObject)asset;
        }

        // The component class, in any loaded assembly, whose name is the stem; null when there is none.
        private static Type ComponentType(string stem)
        {
            lock (componentTypes)
            {
                if (componentTypes.TryGetValue(stem, out Type known))
                    return known;
                Type found = null;
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try
                    {
                        types = assembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        types = e.Types;
                    }
                    foreach (Type type in types)
                    {
                        if (type != null && (type.Name == stem || type.Name == "UI" + stem) && !type.IsAbstract && !type.IsGenericTypeDefinition &&
                            typeof(Component).IsAssignableFrom(type))
                        {
                            found = type;
                            break;
                        }
                    }
                    if (found != null)
                        break;
                }
                componentTypes[stem] = found;
                return found;
            }
        }
    }
}
