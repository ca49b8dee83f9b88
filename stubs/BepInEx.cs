/*
 * Stand-in for the BepInEx mod loader, the host program that loads the plug-in: the plug-in
 * attribute and base class, its logger and config file, the loader's paths, and Chainloader.Load,
 * which adds each [BepInPlugin] class of an assembly to a new game object so that its Awake runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }

        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.BepInExRootPath, "config", info.GUID + ".cfg"));
        }
    }

    public static class Paths
    {
        /// <summary>A BepInEx folder under the folder the host runs in, unless the host sets it.</summary>
        public static string BepInExRootPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx");
    }

    public static class Chainloader
    {
        public static List<BaseUnityPlugin> Load(Assembly assembly) =>
            assembly.GetTypes()
                .Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && t.GetCustomAttribute<BepInPlugin>() != null)
                .Select(t => (BaseUnityPlugin) new GameObject(t.FullName).AddComponent(t))
                .ToList();
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public void LogInfo(object data) => Console.WriteLine($"[Info   :{SourceName}] {data}");
        public void LogError(object data) => Console.WriteLine($"[Error  :{SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        public T Value { get; set; }
        internal ConfigEntry(T value) => Value = value;
    }

    /// <summary>Values are read from the file when it is made; each Bind writes the file anew with
    /// every entry bound so far, in [Section] and "Key = value" lines under their descriptions.</summary>
    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<(string, string), string> fileValues = new Dictionary<(string, string), string>();
        private readonly List<(string section, string key, object entry, string description)> bound =
            new List<(string, string, object, string)>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.Contains("="))
                {
                    int eq = line.IndexOf('=');
                    fileValues[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var existing = bound.FirstOrDefault(b => b.section == section && b.key == key);
            if (existing.entry != null) return (ConfigEntry<T>) existing.entry;

            var entry = new ConfigEntry<T>(defaultValue);
            if (fileValues.TryGetValue((section, key), out string text))
            {
                // An unreadable value keeps the default.
                try { entry.Value = (T) Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
                catch (FormatException) { }
            }
            bound.Add((section, key, entry, description));
            Save();
            return entry;
        }

        private void Save()
        {
            var sb = new StringBuilder();
            foreach (var group in bound.GroupBy(b => b.section))
            {
                sb.Append('[').Append(group.Key).AppendLine("]").AppendLine();
                foreach (var b in group)
                {
                    object value = b.entry.GetType().GetProperty("Value").GetValue(b.entry);
                    string text = value is bool flag ? (flag ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
                    sb.Append("## ").AppendLine(b.description).Append(b.key).Append(" = ").AppendLine(text).AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, sb.ToString());
        }
    }
}
