// Stand-in for the Unity engine, a host that can't run here: plain objects, components, asset bundles
// and addressable assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        // As in the engine, a missing object tests false.
        public static implicit operator bool(Object obj) => (object)obj != null;
    }

    public class Component : Object
    {
        public GameObject gameObject;
    }

    public class Transform : Component
    {
    }

    public class MonoBehaviour : Component
    {
    }

    public class Renderer : Component
    {
    }

    public class Material : Object
    {
        public Shader shader;
    }

    public class Shader : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class Mesh : Object
    {
    }

    public class GameObject : Object
    {
        public readonly List<Component> components = new List<Component>();
        public readonly List<GameObject> children = new List<GameObject>();
        public readonly Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        // Its own, then its children's, depth first, in the order added; no object is inactive here.
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            return components.OfType<T>().Concat(children.SelectMany(child => child.GetComponentsInChildren<T>(includeInactive))).ToArray();
        }
    }

    public class ScriptableObject : Object
    {
        // Runs the new object's private Awake, as the engine does.
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            var instance = new T();
            typeof(T).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance)?.Invoke(instance, null);
            return instance;
        }
    }

    // A bundle here lists its asset names, one a line; each asset is a blank object, the same on every load.
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static AssetBundle LoadFromStream(Stream stream)
        {
            var bundle = new AssetBundle();
            foreach (var assetName in new StreamReader(stream).ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                bundle.assets[assetName] = null;
            }
            return bundle;
        }

        public T LoadAsset<T>(string assetName) where T : Object, new()
        {
            if (!assets.TryGetValue(assetName, out var asset))
            {
                return null;
            }
            return (assets[assetName] = asset ?? new T { name = assetName }) as T;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On
    }
}

namespace UnityEngine.AddressableAssets
{
    // The game's asset at a key: here a blank asset of the asked type, named by its key.
    public static class Addressables
    {
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object, new()
        {
            return new AsyncOperationHandle<T> { result = new T { name = key.ToString() } };
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<T>
    {
        internal T result;

        public T WaitForCompletion() => result;
    }
}
