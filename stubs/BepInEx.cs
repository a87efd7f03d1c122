// Stand-in for the BepInEx mod loader's API: the plug-in attribute and base class, its config file and its log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID;
        public string Name;
        public string Version;

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }

    public class PluginInfo
    {
        public string Location { get; set; }
    }

    /// <summary>The loader gives a plug-in its path, its config file (config/GUID.cfg beside the host) and its log.</summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; }
        public PluginInfo Info { get; }
        public ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin plugin = GetType().GetCustomAttribute<BepInPlugin>();
            Info = new PluginInfo { Location = GetType().Assembly.Location };
            Config = new ConfigFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config", plugin.GUID + ".cfg"));
            Logger = new ManualLogSource(plugin.Name);
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        public Dictionary<string, string> written = new Dictionary<string, string>();

        /// <summary>Reads the values already written in the file: "[section]" lines, then "key = value" lines.</summary>
        public ConfigFile(string path)
        {
            string section = "";
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                string text = line.Trim();
                if (text.StartsWith("[") && text.EndsWith("]"))
                {
                    section = text.Substring(1, text.Length - 2);
                }
                else if (text.Contains("=") && !text.StartsWith("#"))
                {
                    string[] pair = text.Split(new[] { '=' }, 2);
                    written[section + "." + pair[0].Trim()] = pair[1].Trim();
                }
            }
        }

        /// <summary>
        /// Each call returns a fresh entry and writes nothing to the file, whereas BepInEx returns
        /// the entry already bound for that key and, by default, saves the default value and
        /// description into the file.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            // Text that will not convert, such as an enum name, throws here, whereas BepInEx logs
            // a warning and keeps the default.
            T value = written.TryGetValue(section + "." + key, out string text) ? (T)Convert.ChangeType(text, typeof(T)) : defaultValue;
            return new ConfigEntry<T> { Value = value };
        }
    }

    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName;

        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public void LogInfo(object data) => Console.WriteLine("[Info: " + SourceName + "] " + data);
    }
}
