// Stand-in for BepInEx 6 (IL2CPP): the plug-in attribute and base class, the .cfg config file and logging.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name, Version;
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    public static class Paths
    {
        // BepInEx/config under the working folder, where each plug-in's <GUID>.cfg lives.
        public static string ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        public ManualLogSource Log { get; }
        public ConfigFile Config { get; }

        protected BasePlugin()
        {
            var meta = GetType().GetCustomAttribute<BepInPlugin>();
            Log = Logger.CreateLogSource(meta?.Name ?? GetType().Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, (meta?.GUID ?? GetType().Name) + ".cfg"), true);
        }

        public abstract void Load();
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        { Description = description ?? ""; AcceptableValues = acceptableValues; Tags = tags ?? new object[0]; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }
        /// <summary>
        /// There is no check that MinValue is below MaxValue here, unlike BepInEx, which throws
        /// ArgumentException in that case.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }
        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0) return MinValue;
            if (MaxValue.CompareTo(value) < 0) return MaxValue;
            return value;
        }
        public override string ToDescriptionString() => $"# Acceptable value range: From {ConfigFile.Write(MinValue)} to {ConfigFile.Write(MaxValue)}";
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; }
        public string Section { get; }
        public string Key { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        protected ConfigEntryBase(ConfigFile file, string section, string key, Type type, object def, ConfigDescription desc)
        { ConfigFile = file; Section = section; Key = key; SettingType = type; DefaultValue = def; Description = desc ?? new ConfigDescription(""); }

        public string GetSerializedValue() => ConfigFile.Write(BoxedValue);
        public void SetSerializedValue(string value) => BoxedValue = ConfigFile.Read(value, SettingType);
        protected object ClampValue(object v) => Description.AcceptableValues != null ? Description.AcceptableValues.Clamp(v) : v;
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;
        internal ConfigEntry(ConfigFile file, string section, string key, T def, ConfigDescription desc)
            : base(file, section, key, typeof(T), def, desc) { _value = (T)ClampValue(def); }

        public T Value
        {
            get => _value;
            set
            {
                value = (T)ClampValue(value);
                if (Equals(_value, value)) return;
                _value = value;
                ConfigFile.OnSettingChanged(this);
            }
        }
        public override object BoxedValue { get => Value; set => Value = (T)value; }
        internal void Load(string raw) { try { _value = (T)ClampValue(ConfigFile.Read(raw, typeof(T))); } catch (FormatException) { } catch (ArgumentException) { } }
    }

    public sealed class SettingChangedEventArgs : EventArgs
    {
        public ConfigEntryBase ChangedSetting { get; }
        public SettingChangedEventArgs(ConfigEntryBase changedSetting) { ChangedSetting = changedSetting; }
    }

    // Entries are kept by section and key and written to a .cfg file; values found in the file but
    // not bound yet are kept so a later Bind returns them.
    public class ConfigFile
    {
        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;
        public event EventHandler<SettingChangedEventArgs> SettingChanged;
        private readonly Dictionary<(string, string), ConfigEntryBase> _entries = new Dictionary<(string, string), ConfigEntryBase>();
        private readonly Dictionary<(string, string), string> _orphans = new Dictionary<(string, string), string>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath)) Reload();
            else if (saveOnInit) Save();
        }

        public ConfigEntryBase Find(string section, string key) => _entries.TryGetValue((section, key), out var e) ? e : null;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            // Section and key are not checked here, unlike BepInEx, which throws ArgumentException
            // when they hold characters such as '=', '[' or a newline.
            if (_entries.TryGetValue((section, key), out var old)) return (ConfigEntry<T>)old;
            var e = new ConfigEntry<T>(this, section, key, defaultValue, configDescription);
            if (_orphans.TryGetValue((section, key), out string raw)) { e.Load(raw); _orphans.Remove((section, key)); }
            _entries[(section, key)] = e;
            if (SaveOnConfigSet) Save();
            return e;
        }

        public void Reload()
        {
            string section = "";
            foreach (string line in File.ReadAllLines(ConfigFilePath))
            {
                string l = line.Trim();
                if (l.Length == 0 || l.StartsWith("#")) continue;
                if (l.StartsWith("[") && l.EndsWith("]")) { section = l.Substring(1, l.Length - 2); continue; }
                int eq = l.IndexOf('=');
                if (eq < 0) continue;
                string key = l.Substring(0, eq).Trim(), val = l.Substring(eq + 1).Trim();
                if (_entries.TryGetValue((section, key), out var e)) e.SetSerializedValue(val);
                else _orphans[(section, key)] = val;
            }
        }

        public void Save()
        {
            string dir = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            var w = new StringWriter();
            var sections = new SortedSet<string>(StringComparer.Ordinal);
            foreach (var k in _entries.Keys) sections.Add(k.Item1);
            foreach (var k in _orphans.Keys) sections.Add(k.Item1);
            foreach (string s in sections)
            {
                w.WriteLine($"[{s}]");
                w.WriteLine();
                foreach (var e in _entries.Values)
                {
                    if (e.Section != s) continue;
                    w.WriteLine("## " + e.Description.Description.Replace("\n", "\n## "));
                    w.WriteLine($"# Setting type: {e.SettingType.Name}");
                    w.WriteLine($"# Default value: {Write(e.DefaultValue)}");
                    if (e.Description.AcceptableValues != null) w.WriteLine(e.Description.AcceptableValues.ToDescriptionString());
                    w.WriteLine($"{e.Key} = {e.GetSerializedValue()}");
                    w.WriteLine();
                }
                foreach (var o in _orphans) if (o.Key.Item1 == s) { w.WriteLine($"{o.Key.Item2} = {o.Value}"); w.WriteLine(); }
            }
            File.WriteAllText(ConfigFilePath, w.ToString());
        }

        internal void OnSettingChanged(ConfigEntryBase entry)
        {
            if (SaveOnConfigSet) Save();
            SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry));
        }

        internal static string Write(object v) => v switch
        {
            null => "",
            bool b => b ? "true" : "false",
            IFormattable f when !(v is Enum) => f.ToString(null, CultureInfo.InvariantCulture),
            _ => v.ToString()
        };

        internal static object Read(string s, Type t)
        {
            if (t.IsEnum) return Enum.Parse(t, s.Trim(), true);
            return Convert.ChangeType(s.Trim(), t, CultureInfo.InvariantCulture);
        }
    }
}

namespace BepInEx.Logging
{
    [Flags]
    public enum LogLevel { None = 0, Fatal = 1, Error = 2, Warning = 4, Message = 8, Info = 16, Debug = 32, All = 63 }

    public interface ILogSource { string SourceName { get; } }

    public interface ILogListener : IDisposable { void LogEvent(object sender, LogEventArgs eventArgs); }

    public class LogEventArgs : EventArgs
    {
        public object Data { get; }
        public LogLevel Level { get; }
        public ILogSource Source { get; }
        public LogEventArgs(object data, LogLevel level, ILogSource source) { Data = data; Level = level; Source = source; }
        public override string ToString() => $"[{Level,-7}:{Source?.SourceName,10}] {Data}";
    }

    public class ManualLogSource : ILogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public void Log(LogLevel level, object data)
        {
            var args = new LogEventArgs(data, level, this);
            // Every message is printed here, unlike BepInEx, where printing is left to the
            // registered listeners.
            Console.WriteLine(args.ToString());
            foreach (var l in new List<ILogListener>(Logger.Listeners)) l.LogEvent(this, args);
        }
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
    }

    public static class Logger
    {
        public static ICollection<ILogListener> Listeners { get; } = new List<ILogListener>();
        /// <summary>
        /// The new source is not registered here, unlike BepInEx, which adds it to Logger.Sources
        /// so listeners receive its messages.
        /// </summary>
        public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);
    }
}
