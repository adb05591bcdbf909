// Stand-in for the BepInEx mod loader: the plug-in attribute, the base class that hands a plug-in
// its logger and its config file, and a config file that reads the values saved in it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin(string guid, string name, string version) : Attribute
    {
        public string GUID { get; } = guid;
        public string Name { get; } = name;
        public string Version { get; } = version;
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            // The loader keeps each plug-in's settings in BepInEx/config/<GUID>.cfg under the game's folder.
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource(string sourceName)
    {
        public void LogInfo(object data) => Console.WriteLine($"[Info   :{sourceName,10}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<(string Section, string Key), string> _saved = new();

        // Reads "[Section]" headers and "Key = Value" lines; "#" starts a comment line.
        public ConfigFile(string path)
        {
            if (!File.Exists(path)) return;
            string section = "";
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1].Trim();
                else if (eq > 0 && line[0] != '#') _saved[(section, line[..eq].Trim())] = line[(eq + 1)..].Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
            => Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
            => new() { Value = _saved.TryGetValue((section, key), out var s) ? Parse<T>(s) : defaultValue };

        private static T Parse<T>(string s) => typeof(T).IsEnum
            ? (T)Enum.Parse(typeof(T), s, true)
            : (T)Convert.ChangeType(s, typeof(T), CultureInfo.InvariantCulture);
    }

    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }

    // Kept, not enforced: the config UI enforces the acceptable values.
    public class ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
    {
        public string Description { get; } = description;
        public AcceptableValueBase AcceptableValues { get; } = acceptableValues;
    }

    public abstract class AcceptableValueBase { }

    public class AcceptableValueList<T>(params T[] acceptableValues) : AcceptableValueBase
    {
        public T[] AcceptableValues { get; } = acceptableValues;
    }

    public class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase
    {
        public T MinValue { get; } = minValue;
        public T MaxValue { get; } = maxValue;
    }
}
