// Stand-in for the Unity engine (UnityEngine and UnityEngine.UI): only the members the plug-in, the game stand-in and the host call.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
#pragma warning disable CS0660, CS0661
    public class Object
    {
        private static readonly List<Object> _all = new List<Object>();
        private bool _destroyed;

        public string name { get; set; }

        public Object()
        {
            lock (_all)
            {
                _all.Add(this);
            }
        }

        internal static T[] FindAll<T>()
        {
            lock (_all)
            {
                return _all.OfType<T>().ToArray();
            }
        }

        public static void Destroy(Object obj)
        {
            // Destroy takes effect at once in this stub, unlike Unity, which destroys the object
            // after the current Update loop.
            obj._destroyed = true;
        }

        // A destroyed object equals null, as in the engine.
        public static bool operator ==(Object x, Object y) => x is null || y is null ? (x ?? y)?._destroyed != false : ReferenceEquals(x, y);

        public static bool operator !=(Object x, Object y) => !(x == y);
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return Object.FindAll<T>();
        }
    }

    public class Component : Object
    {
        private GameObject _gameObject;

        public GameObject gameObject { get => this == null ? throw new System.InvalidOperationException(GetType().Name + " was destroyed") : _gameObject; internal set => _gameObject = value; }

        public Transform transform => gameObject.transform;
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform
    {
        public Vector3 localScale = new Vector3(1f, 1f, 1f);
    }

    public class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();

        public Transform transform { get; } = new Transform();

        public GameObject(string name = null)
        {
            this.name = name;
        }

        /// <summary>
        /// No Awake runs here, unlike Unity, which calls Awake on the new component during
        /// AddComponent, so callers send it themselves.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            _components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return _components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Calls the named method, private too, on each component that has it.
        /// </summary>
        public void SendMessage(string methodName)
        {
            foreach (var component in _components.ToArray())
            {
                component.GetType()
                    .GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null)
                    ?.Invoke(component, null);
            }
        }
    }

    public class Sprite : Object
    {
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z = 0f)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    /// <summary>
    /// Reads a zip archive in place of an engine-built bundle; each entry is a sprite named after its file.
    /// </summary>
    public class AssetBundle : Object
    {
        private HashSet<string> _assetNames;

        public static AssetBundle LoadFromStream(Stream stream)
        {
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Read, true))
            {
                return new AssetBundle { _assetNames = archive.Entries.Select(e => e.FullName).ToHashSet() };
            }
        }

        public T LoadAsset<T>(string name) where T : Object, new()
        {
            return _assetNames.Contains(name) ? new T { name = Path.GetFileNameWithoutExtension(name) } : null;
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = new Color(1f, 1f, 1f);
    }
}
