// Stand-in for the Godot engine's C# API, not the engine: input, window and audio servers that keep
// their state and print each change, ConfigFile in Godot's text form, paths, and small value types.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Godot;

public static class Input
{
    static readonly HashSet<string> Held = new(), JustPressed = new();

    public static void ActionPress(string action)
    {
        if (Held.Add(action)) JustPressed.Add(action);
    }

    public static void ActionRelease(string action) => Held.Remove(action);
    public static bool IsActionJustPressed(string action) => JustPressed.Contains(action);
    public static float GetAxis(string negativeAction, string positiveAction) =>
        (Held.Contains(positiveAction) ? 1 : 0) - (Held.Contains(negativeAction) ? 1 : 0);

    /// <summary>
    /// This stub calls only _UnhandledInput, on every node in turn. Godot first offers the event to
    /// _Input and to controls, and stops passing it on once it is handled.
    /// </summary>
    public static void ParseInputEvent(InputEvent @event) =>
        SceneTree.Instance.Root.Subtree().ToList().ForEach(n => n._UnhandledInput(@event));

    internal static void EndFrame() => JustPressed.Clear();
}

public static class DisplayServer
{
    public enum WindowMode { Windowed, ExclusiveFullscreen = 4 }

    static Vector2I _size;
    static WindowMode _mode;

    public static void WindowSetSize(Vector2I size)
    {
        _size = size;
        GD.Print($"window size: {size.X}x{size.Y}");
    }

    /// <summary>
    /// This stub gives (0, 0) until WindowSetSize has been called, unlike Godot, which reports the
    /// real window size.
    /// </summary>
    public static Vector2I WindowGetSize() => _size;

    public static void WindowSetMode(WindowMode mode)
    {
        _mode = mode;
        GD.Print($"window mode: {mode}");
    }

    public static WindowMode WindowGetMode() => _mode;
}

/// <summary>The buses of res://default_bus_layout.tres, Master first, each at 0 dB when a tree starts.</summary>
public static class AudioServer
{
    static readonly List<string> Names = new();
    static readonly List<float> Volumes = new();

    internal static void Load()
    {
        Names.Clear();
        Names.Add("Master");
        Names.AddRange(File.ReadLines(ProjectSettings.GlobalizePath("res://default_bus_layout.tres"))
            .Select(line => Regex.Match(line, "^bus/\\d+/name = &\"(.*)\"$")).Where(m => m.Success).Select(m => m.Groups[1].Value));
        Volumes.Clear();
        Volumes.AddRange(Names.Select(_ => 0f));
    }

    public static int GetBusIndex(string busName) => Names.IndexOf(busName);
    /// <summary>
    /// An index out of range, such as the -1 that GetBusIndex gives for an unknown name, makes this
    /// stub throw in both the get and the set. Godot prints an error instead.
    /// </summary>
    public static float GetBusVolumeDb(int busIdx) => Volumes[busIdx];

    public static void SetBusVolumeDb(int busIdx, float volumeDb)
    {
        Volumes[busIdx] = volumeDb;
        GD.Print(FormattableString.Invariant($"bus {Names[busIdx]}: {volumeDb:0.00} dB"));
    }
}

/// <summary>res:// is the project's files, copied beside the program; user:// is user/ beside it.</summary>
public static class ProjectSettings
{
    public static string GlobalizePath(string path) =>
        path.StartsWith("res://") ? Path.Combine(AppContext.BaseDirectory, path[6..])
        : path.StartsWith("user://") ? Path.Combine(AppContext.BaseDirectory, "user", path[7..]) : path;
}

public class ConfigFile
{
    readonly Dictionary<string, Dictionary<string, Variant>> _sections = new();

    public Variant GetValue(string section, string key, Variant @default = default) =>
        _sections.TryGetValue(section, out var keys) && keys.TryGetValue(key, out var value) ? value : @default;

    public void SetValue(string section, string key, Variant value)
    {
        if (!_sections.TryGetValue(section, out var keys)) _sections[section] = keys = new();
        keys[key] = value;
    }

    public Error Load(string path)
    {
        path = ProjectSettings.GlobalizePath(path);
        if (!File.Exists(path)) return Error.FileNotFound;
        var section = "";
        foreach (var line in File.ReadLines(path).Select(l => l.Trim()))
        {
            if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1];
            else if (line.IndexOf('=') is > 0 and var eq) SetValue(section, line[..eq], Parse(line[(eq + 1)..]));
        }
        return Error.Ok;
    }

    public Error Save(string path)
    {
        path = ProjectSettings.GlobalizePath(path);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, string.Concat(_sections.Select(s =>
            $"[{s.Key}]\n\n{string.Concat(s.Value.Select(kv => $"{kv.Key}={Text(kv.Value.Obj)}\n"))}\n")));
        return Error.Ok;
    }

    /// <summary>
    /// This stub reads only booleans, quoted strings without escapes, integers and floats, and
    /// keeps any other text as a plain string. Godot's ConfigFile parses any Variant literal.
    /// </summary>
    static Variant Parse(string text) =>
        text is "true" or "false" ? text == "true"
        : text.StartsWith('"') ? text[1..^1]
        : long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var integer) ? Variant.From(integer)
        : double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var real) ? real : text;

    static string Text(object value) => value switch
    {
        bool b => b ? "true" : "false",
        string s => $"\"{s}\"",
        _ => Convert.ToString(value, CultureInfo.InvariantCulture),
    };
}

public static class GD
{
    public static void Print(string what) => Console.WriteLine(what);
    public static void PrintErr(string what) => Console.Error.WriteLine(what);
}

public static class Mathf
{
    public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    public static float Min(float a, float b) => Math.Min(a, b);
    public static float Lerp(float from, float to, float weight) => from + (to - from) * weight;
    public static float LinearToDb(float linear) => (float)(20 * Math.Log10(linear));
}

public struct Vector2
{
    public float X, Y;
    public Vector2(float x, float y) => (X, Y) = (x, y);
    public static Vector2 Zero => new(0, 0);
    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.X + b.X, a.Y + b.Y);
    public static Vector2 operator *(Vector2 v, float scale) => new(v.X * scale, v.Y * scale);
    public override string ToString() => FormattableString.Invariant($"({X}, {Y})");
}

public struct Vector2I
{
    public int X, Y;
    public Vector2I(int x, int y) => (X, Y) = (x, y);
    public override string ToString() => $"({X}, {Y})";
}
