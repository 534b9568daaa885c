// Stand-in for BepInEx's configuration: `Key = Value` under `[Section]` in the plug-in's .cfg file, clamped to its range.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace BepInEx.Configuration;

public sealed class ConfigFile {
    readonly Dictionary<(string, string), string> values = [];

    public ConfigFile(string path) {
        var section = "";
        foreach (var raw in File.Exists(path) ? File.ReadAllLines(path) : []) {
            var line = raw.Trim();
            if (line.StartsWith('[') && line.EndsWith(']')) {
                section = line[1..^1].Trim();
            } else if (!line.StartsWith('#') && line.Split('=', 2) is [var key, var value]) {
                values[(section, key.Trim())] = value.Trim();
            }
        }
    }

    /// <summary>
    /// BepInEx's own Bind also writes the entry, with its default and description, back to the .cfg
    /// file; this stub only reads the file and never writes it.
    /// </summary>
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription) {
        var entry = new ConfigEntry<T>(configDescription) { Value = defaultValue };
        if (values.TryGetValue((section, key), out var text)) {
            entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        }
        return entry;
    }
}

public sealed class ConfigEntry<T>(ConfigDescription description) {
    T value;

    public T Value {
        get => value;
        set => this.value = description.AcceptableValues is { } acceptable ? (T)acceptable.Clamp(value) : value;
    }
}

public sealed class ConfigDescription {
    public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) => AcceptableValues = acceptableValues;

    public AcceptableValueBase AcceptableValues { get; }
}

public abstract class AcceptableValueBase {
    public abstract object Clamp(object value);
}

public sealed class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase where T : IComparable {
    public override object Clamp(object value) =>
        minValue.CompareTo(value) > 0 ? minValue : maxValue.CompareTo(value) < 0 ? maxValue : value;
}
