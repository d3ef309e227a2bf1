// Stand-in for the BepInEx loader's BepInEx and BepInEx.Configuration: the plugin attributes, the config folder
// that the host sets, and a config file read and written in INI format through ini-parser. Not the loader.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using IniParser;
using IniParser.Model;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID;

        public BepInPlugin(string GUID, string Name, string Version) => this.GUID = GUID;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1 }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags) { }
    }

    public static class Paths
    {
        public static string ConfigPath;
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        /// <summary>The plugin's config file, named after the GUID in its BepInPlugin attribute.</summary>
        public ConfigFile Config { get; }

        protected BaseUnityPlugin() =>
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, GetType().GetCustomAttribute<BepInPlugin>().GUID + ".cfg"));
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private static readonly FileIniDataParser parser = new FileIniDataParser();
        private readonly IniData data;

        public string ConfigFilePath { get; }

        public ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
            data = File.Exists(configPath) ? parser.ReadFile(configPath) : new IniData();
        }

        /// <summary>
        /// The file's value under [section] key, else the default; the file is then written with every bound
        /// entry so that a user can edit it.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var text = data[section][key];
            var entry = new ConfigEntry<T> { Value = text == null ? defaultValue : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture) };
            data[section][key] = Convert.ToString(entry.Value, CultureInfo.InvariantCulture);
            parser.WriteFile(ConfigFilePath, data);
            return entry;
        }
    }

    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description) { }
    }
}
