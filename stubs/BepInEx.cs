// Stand-in for BepInEx, the plugin loader: the plugin base class and attribute, config files and log
// sources; and HarmonyX's UnpatchSelf, which BepInEx's Harmony has and Lib.Harmony lacks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public string GUID { get; private set; }
        public string Name { get; private set; }
        public string Version { get; private set; }
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; private set; }
        public ConfigFile Config { get; private set; }
        /// <summary>The config file is BepInEx/config/GUID.cfg under the current folder.</summary>
        protected BaseUnityPlugin()
        {
            BepInPlugin info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        public string Section { get; internal set; }
        public string Key { get; internal set; }
        public string Description { get; internal set; }
        public abstract object BoxedValue { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        /// <summary>
        /// Setting Value here only stores it, whereas BepInEx's entry also raises SettingChanged
        /// and, by default, saves the file.
        /// </summary>
        public T Value { get; set; }
        public override object BoxedValue { get { return Value; } }
    }

    public sealed class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<string, string> saved = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
        public ConfigFile(string path)
        {
            this.path = path; string section = "";
            if (File.Exists(path)) foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim(); int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && equals > 0) saved[section + "." + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }
        }
        /// <summary>The saved value where the file has a valid one, else the default; the file is written again.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            ConfigEntry<T> entry = new ConfigEntry<T> { Section = section, Key = key, Description = description, Value = defaultValue };
            string text;
            if (saved.TryGetValue(section + "." + key, out text))
                try { entry.Value = (T)(typeof(T).IsEnum ? Enum.Parse(typeof(T), text, true) : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)); }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException) { }
            entries.Add(entry); Save();
            return entry;
        }
        public void Save()
        {
            StringBuilder text = new StringBuilder();
            foreach (IGrouping<string, ConfigEntryBase> section in entries.GroupBy(e => e.Section))
            {
                text.Append("[" + section.Key + "]\n");
                foreach (ConfigEntryBase e in section)
                    text.Append("\n## " + e.Description + "\n" + e.Key + " = " + (e.BoxedValue is bool ? e.BoxedValue.ToString().ToLowerInvariant() : Convert.ToString(e.BoxedValue, CultureInfo.InvariantCulture)) + "\n");
                text.Append("\n");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text.ToString());
        }
    }
}

namespace BepInEx.Logging
{
    /// <summary>Prints "[Level :Source] message" lines to standard output.</summary>
    public sealed class ManualLogSource
    {
        public string SourceName { get; private set; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public void LogInfo(object data) { Log("Info", data); }
        public void LogWarning(object data) { Log("Warning", data); }
        public void LogError(object data) { Log("Error", data); }
        private void Log(string level, object data) { Console.WriteLine("[" + level.PadRight(7) + ":" + SourceName.PadLeft(10) + "] " + data); }
    }
}

namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) { harmony.UnpatchAll(harmony.Id); }
    }
}
