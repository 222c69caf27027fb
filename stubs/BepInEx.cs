// Stand-in for the BepInEx plug-in loader: plug-in attributes, the config path, logging and the config file.
using BepInEx.Configuration;
using BepInEx.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public readonly string GUID;
        public readonly string Name;

        /// <summary>
        /// Version is dropped in this stub; BepInEx keeps it as the plug-in's version.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public BepInDependency(string DependencyGUID)
        {
        }
    }

    public static class Paths
    {
        /// <summary>
        /// A settable field here; in BepInEx the loader sets ConfigPath and it has no public
        /// setter.
        /// </summary>
        public static string ConfigPath = Path.Combine("BepInEx", "config");
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string m_sourceName;

        public ManualLogSource(string sourceName)
        {
            m_sourceName = sourceName;
        }

        public void LogInfo(object data)
        {
            Console.WriteLine("[Info   :" + m_sourceName + "] " + data);
        }

        public void LogWarning(object data)
        {
            Console.WriteLine("[Warning:" + m_sourceName + "] " + data);
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        internal readonly List<ConfigEntryBase> Entries = new List<ConfigEntryBase>();
        private readonly Dictionary<string, string> m_fileValues;

        public ConfigFile(string configPath)
        {
            m_fileValues = File.Exists(configPath) ? Parse(File.ReadAllLines(configPath)) : new Dictionary<string, string>();
        }

        // Reads "[Section]" and "Key = Value" lines into "Section/Key" keys; '#' starts a comment.
        internal static Dictionary<string, string> Parse(IEnumerable<string> lines)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            string section = "";
            foreach (string raw in lines)
            {
                string line = raw.Split('#')[0].Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (equals > 0)
                {
                    values[section + "/" + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }
            return values;
        }

        /// <summary>
        /// This stub only reads the .cfg file and never saves it, while BepInEx writes bound
        /// entries back to the file.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            ConfigEntry<T> entry = new ConfigEntry<T>(section, key, defaultValue, configDescription ?? new ConfigDescription(""));
            if (m_fileValues.TryGetValue(entry.Path, out string text))
            {
                entry.SetSerializedValue(text);
            }
            Entries.Add(entry);
            return entry;
        }
    }

    public abstract class ConfigEntryBase
    {
        internal readonly string Path;
        public readonly ConfigDescription Description;

        protected ConfigEntryBase(string section, string key, ConfigDescription description)
        {
            Path = section + "/" + key;
            Description = description;
        }

        public abstract void SetSerializedValue(string value);
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        private T m_value;

        internal ConfigEntry(string section, string key, T defaultValue, ConfigDescription description)
            : base(section, key, description)
        {
            Value = defaultValue;
        }

        public T Value
        {
            get { return m_value; }
            set { m_value = Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value); }
        }

        public override void SetSerializedValue(string value)
        {
            // Text that cannot be converted throws here; BepInEx logs a warning and keeps the
            // current value.
            Value = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public class ConfigDescription
    {
        public readonly AcceptableValueBase AcceptableValues;
        public readonly object[] Tags;

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            AcceptableValues = acceptableValues;
            Tags = tags;
        }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T m_min;
        private readonly T m_max;

        /// <summary>
        /// BepInEx throws when minValue is not below maxValue; this stub accepts any pair.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue)
        {
            m_min = minValue;
            m_max = maxValue;
        }

        public override object Clamp(object value)
        {
            T typed = (T)value;
            return typed.CompareTo(m_min) < 0 ? m_min : typed.CompareTo(m_max) > 0 ? m_max : typed;
        }
    }
}
