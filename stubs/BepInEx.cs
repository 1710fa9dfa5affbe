// Stand-in for the BepInEx mod loader: only the members the plug-in and the host call.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }

        /// <summary>
        /// Name and Version are dropped in this stub, unlike BepInEx, whose attribute keeps them as
        /// properties.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
        }
    }

    public static class Paths
    {
        /// <summary>
        /// Set by the host before a plug-in loads.
        /// </summary>
        public static string ConfigPath { get; set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            string guid = GetType().GetCustomAttribute<BepInPlugin>().GUID;
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, guid + ".cfg"));
        }
    }

    /// <summary>
    /// Queues calls from other threads; the host runs them on its own thread with DrainQueue once a frame.
    /// </summary>
    public class ThreadingHelper : ISynchronizeInvoke
    {
        private static readonly int _mainThreadId = Environment.CurrentManagedThreadId;
        private static readonly ConcurrentQueue<Task<object>> _queue = new ConcurrentQueue<Task<object>>();

        public static ISynchronizeInvoke SynchronizingObject { get; } = new ThreadingHelper();

        public static void DrainQueue()
        {
            while (_queue.TryDequeue(out var call))
            {
                call.RunSynchronously();
            }
        }

        public bool InvokeRequired => Environment.CurrentManagedThreadId != _mainThreadId;

        public IAsyncResult BeginInvoke(Delegate method, object[] args)
        {
            var call = new Task<object>(() => method.DynamicInvoke(args));
            _queue.Enqueue(call);
            return call;
        }

        public object EndInvoke(IAsyncResult result)
        {
            return ((Task<object>)result).Result;
        }

        public object Invoke(Delegate method, object[] args)
        {
            return InvokeRequired ? EndInvoke(BeginInvoke(method, args)) : method.DynamicInvoke(args);
        }
    }
}

namespace BepInEx.Logging
{
    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName)
        {
            return new ManualLogSource(sourceName);
        }
    }

    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public void LogDebug(object data) => Log("Debug", data);
        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        private void Log(string level, object data)
        {
            Console.WriteLine($"[{level,-7}:{SourceName}] {data}");
        }
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// A plain-text config file: "[Section]", then a "## description" line and "Key = value" per entry.
    /// </summary>
    public class ConfigFile
    {
        private readonly string _path;
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();
        private Dictionary<(string, string), string> _values;

        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigFile(string configPath)
        {
            _path = configPath;
            _values = Read();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            // Binding the same section and key again makes a second entry in this stub, unlike
            // BepInEx, which returns the entry already bound.
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription);
            _entries.Add(entry);
            if (_values.TryGetValue((section, key), out string text))
            {
                entry.SetSerializedValue(text);
            }
            Save();
            return entry;
        }

        /// <summary>
        /// Re-reads the file and sets each bound entry found in it; a value that does not parse throws.
        /// </summary>
        public void Reload()
        {
            _values = Read();
            foreach (var entry in _entries)
            {
                if (_values.TryGetValue((entry.Section, entry.Key), out string text))
                {
                    entry.SetSerializedValue(text);
                }
            }
        }

        public void Save()
        {
            var text = new StringBuilder();
            foreach (var section in _entries.GroupBy(e => e.Section))
            {
                text.AppendLine($"[{section.Key}]").AppendLine();
                foreach (var entry in section)
                {
                    text.AppendLine($"## {entry.Description.Description}");
                    text.AppendLine($"{entry.Key} = {entry.GetSerializedValue()}").AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, text.ToString());
        }

        private Dictionary<(string, string), string> Read()
        {
            var values = new Dictionary<(string, string), string>();
            string section = "";
            foreach (string line in File.Exists(_path) ? File.ReadAllLines(_path) : new string[0])
            {
                string trimmed = line.Trim();
                int equals = trimmed.IndexOf('=');
                if (trimmed.StartsWith("[") && trimmed.EndsWith("]"))
                {
                    section = trimmed.Substring(1, trimmed.Length - 2);
                }
                else if (!trimmed.StartsWith("#") && equals > 0)
                {
                    values[(section, trimmed.Substring(0, equals).Trim())] = trimmed.Substring(equals + 1).Trim();
                }
            }
            return values;
        }
    }

    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }

        /// <summary>
        /// Any minimum and maximum are accepted in this stub, unlike BepInEx, which throws when the
        /// minimum is not below the maximum.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0)
            {
                return MinValue;
            }
            return MaxValue.CompareTo(value) < 0 ? MaxValue : value;
        }
    }

    public abstract class ConfigEntryBase
    {
        public string Section { get; protected set; }
        public string Key { get; protected set; }
        public ConfigDescription Description { get; protected set; }

        public abstract string GetSerializedValue();
        public abstract void SetSerializedValue(string text);
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile _file;
        private T _value;

        public event EventHandler SettingChanged;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description)
        {
            _file = file;
            Section = section;
            Key = key;
            Description = description ?? new ConfigDescription("");
            _value = defaultValue;
        }

        /// <summary>
        /// Setting clamps through the acceptable values; a new value raises SettingChanged and is saved.
        /// </summary>
        public T Value
        {
            get => _value;
            set
            {
                T clamped = Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
                if (Equals(_value, clamped))
                {
                    return;
                }
                _value = clamped;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                if (_file.SaveOnConfigSet)
                {
                    _file.Save();
                }
            }
        }

        // Text forms: floats in the invariant culture, enums by name, a colour as "r, g, b, a".
        public override string GetSerializedValue()
        {
            // A colour is written as four comma-separated numbers in this stub, unlike BepInEx,
            // which stores it as an RGBA hex string.
            return _value switch
            {
                float number => number.ToString(CultureInfo.InvariantCulture),
                Color c => string.Join(", ", new[] { c.r, c.g, c.b, c.a }.Select(x => x.ToString(CultureInfo.InvariantCulture))),
                _ => _value.ToString()
            };
        }

        /// <summary>
        /// A value that does not parse throws out of this stub's method, unlike BepInEx, which logs
        /// a warning and leaves the entry's value unchanged.
        /// </summary>
        public override void SetSerializedValue(string text)
        {
            if (typeof(T) == typeof(Color))
            {
                float[] p = text.Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                Value = (T)(object)new Color(p[0], p[1], p[2], p[3]);
            }
            else
            {
                Value = (T)(typeof(T).IsEnum ? Enum.Parse(typeof(T), text) : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture));
            }
        }
    }
}
