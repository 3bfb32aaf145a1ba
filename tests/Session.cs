using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Example;
using Newtonsoft.Json.Linq;
using TimberVisualiser.Settings;
using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>Starts the host as the editor after a domain reload, and runs its commands.</summary>
internal static class Session
{
    public static readonly string Sample = Path.Combine(AppContext.BaseDirectory, "sample.prefab.json");

    private const BindingFlags Statics = BindingFlags.NonPublic | BindingFlags.Static;

    /// <summary>Forgets what an earlier host left in static state: settings, events, windows, selection.</summary>
    public static void Reset()
    {
        EditorPrefs.DeleteAll();
        foreach (var field in typeof(VisualiserSettings).GetFields(Statics).Where(f => f.FieldType == typeof(Color?)))
            field.SetValue(null, null);
        foreach (var field in new[] { typeof(SceneView), typeof(PrefabStage) }.SelectMany(t => t.GetFields(Statics))
                     .Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType)))
            field.SetValue(null, null);
        ((IList)typeof(EditorWindow).GetField("Windows", Statics).GetValue(null)).Clear();
        Selection.activeGameObject = null;
    }

    /// <summary>A new host, after Reset, and what it printed for the commands.</summary>
    public static (EditorHost host, string[] lines) Start(params string[] commands)
    {
        Reset();
        return Launch(commands);
    }

    /// <summary>A new host on the settings as they stand.</summary>
    public static (EditorHost host, string[] lines) Launch(params string[] commands)
    {
        EditorHost host = null;
        var lines = Capture(() => host = new EditorHost());
        return (host, lines.Concat(Run(host, commands)).ToArray());
    }

    public static string[] Run(EditorHost host, params string[] commands) =>
        Capture(() =>
        {
            foreach (var command in commands) host.Run(command);
        });

    /// <summary>The lines of the last command's frame.</summary>
    public static string[] LastFrame(string[] lines) =>
        lines.Skip(Array.FindLastIndex(lines, l => l.StartsWith("> ")) + 1).ToArray();

    /// <summary>A copy of the sample prefab, changed by the edit.</summary>
    public static string Prefab(Action<JObject> edit)
    {
        var json = JObject.Parse(File.ReadAllText(Sample));
        edit(json);
        var path = Path.GetTempFileName();
        File.WriteAllText(path, json.ToString());
        return path;
    }

    private static string[] Capture(Action action)
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
    }
}
