// Stand-in for BepInEx, the plug-in loader, which no registry serves: the plug-in attribute, the plug-in
// base and a small working config file, with only the members that the plug-in calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
        }

        public string GUID { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        /// <summary>
        /// BepInEx/config/GUID.cfg under the current folder, which plays the game's root.
        /// </summary>
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            string guid = GetType().GetCustomAttribute<BepInPlugin>().GUID;
            Config = new ConfigFile(Path.Combine("BepInEx", "config", guid + ".cfg"), true);
        }
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// A config file as a user edits it: [section] headers, "key = value" lines and "#" comments. Every
    /// Bind writes the file anew with all bound entries.
    /// </summary>
    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<(string, string), string> fileValues = new();
        private readonly Dictionary<(string Section, string Key), string> entries = new();

        public ConfigFile(string path, bool saveOnInit)
        {
            this.path = path;
            if (File.Exists(path))
            {
                string section = "";
                foreach (string raw in File.ReadAllLines(path))
                {
                    string line = raw.Trim();
                    int eq = line.IndexOf('=');
                    if (line.StartsWith("[") && line.EndsWith("]"))
                        section = line[1..^1];
                    else if (!line.StartsWith("#") && eq > 0)
                        fileValues[(section, line[..eq].Trim())] = line[(eq + 1)..].Trim();
                }
            }
            else if (saveOnInit)
                Save();
        }

        /// <summary>
        /// The file's value for the key, else the default; so too for a value that does not parse or
        /// that the acceptable values refuse.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            T value = defaultValue;
            if (fileValues.TryGetValue((section, key), out string text))
            {
                try
                {
                    value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                }
                if (configDescription.AcceptableValues?.IsValid(value) == false)
                    value = defaultValue;
            }

            string written = value is bool flag ? (flag ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
            string acceptable = configDescription.AcceptableValues == null ? "" : "\n" + configDescription.AcceptableValues.ToDescriptionString();
            entries[(section, key)] = "## " + configDescription.Description.Replace("\n", "\n## ") + acceptable + $"\n{key} = {written}\n";
            Save();
            return new ConfigEntry<T>(value);
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllLines(path, entries.GroupBy(e => e.Key.Section).Select(s => $"[{s.Key}]\n\n" + string.Join("\n", s.Select(e => e.Value))));
        }
    }

    public class ConfigEntry<T>
    {
        internal ConfigEntry(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }

        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract bool IsValid(object value);

        public abstract string ToDescriptionString();
    }

    public class AcceptableValueList<T> : AcceptableValueBase
    {
        private readonly T[] acceptableValues;

        public AcceptableValueList(params T[] acceptableValues)
        {
            this.acceptableValues = acceptableValues;
        }

        public override bool IsValid(object value) => Array.IndexOf(acceptableValues, value) >= 0;

        public override string ToDescriptionString() => "# Acceptable values: " + string.Join(", ", acceptableValues);
    }
}
