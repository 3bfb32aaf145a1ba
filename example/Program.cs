// The start: a console host that plays the Unity editor for the package, and no more. Its build
// folder is the Unity project, with the package embedded in Packages/. It loads the project's
// assemblies, runs the [InitializeOnLoad] classes, makes the [Overlay] toolbars and, after each
// command read from standard input, runs one editor frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEditor;
using UnityEditor.Overlays;
using UnityEditor.SceneManagement;
using UnityEditor.Toolbars;
using UnityEngine;

namespace Example;

/// <summary>
/// The constructor uses reflection over the project's types to collect everything the editor would
/// call: toolbar toggles, menu items, gizmo methods and custom editors. Run then stores each
/// command as state that the next Frame's controls read, and Frame draws the result.
/// </summary>
public class EditorHost
{
    /// <summary>The Unity project's assemblies: the game's first, then the package's.</summary>
    private static readonly string[] ProjectAssemblies = { "Game", "Timberborn.Clusters", "TimberVisualiser" };

    /// <summary>
    /// Set in a field initialiser, which runs before the constructor changes the current folder, so
    /// prefab paths given to open stay relative to the folder the program was started from.
    /// </summary>
    private readonly string _startFolder = Directory.GetCurrentDirectory();
    private readonly SceneView _sceneView = new();
    private readonly Dictionary<string, EditorToolbarToggle> _toggles = new();
    private readonly Dictionary<string, MethodInfo> _menuItems = new();
    private readonly List<(MethodInfo method, GizmoType flags, Type componentType)> _gizmoMethods;
    private readonly List<Type> _editors;
    private readonly List<GameObject> _objects = new();
    /// <summary>
    /// The object that Inspector was made for. Frame compares it with the selection so the
    /// inspector is rebuilt only when the selection changes, and its own fields survive between
    /// frames.
    /// </summary>
    private GameObject _inspected;

    /// <summary>The game's inspector of the selected object, made when the selection changes.</summary>
    public Editor Inspector { get; private set; }

    public EditorHost()
    {
        // Moves to the build folder, which is the project root, because
        // AssetDatabase.LoadAssetAtPath checks Assets/ and Packages/ paths relative to the current
        // folder.
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        var types = ProjectAssemblies.SelectMany(name => Assembly.Load(name).GetTypes()).ToList();
        // Each static constructor runs here, before any toolbar, window or frame exists.
        foreach (var type in types.Where(t => t.IsDefined(typeof(InitializeOnLoadAttribute))))
            RuntimeHelpers.RunClassConstructor(type.TypeHandle);

        var elements = types.Where(t => t.IsDefined(typeof(EditorToolbarElementAttribute)))
            .ToDictionary(t => t.GetCustomAttribute<EditorToolbarElementAttribute>().id);
        foreach (var type in types.Where(t => t.IsDefined(typeof(OverlayAttribute))))
        {
            // The true argument allows the protected ToolbarOverlay constructor of a subclass; an
            // [Overlay] type that is not a ToolbarOverlay fails this cast.
            var overlay = (ToolbarOverlay)Activator.CreateInstance(type, true);
            Console.WriteLine($"Toolbar '{type.GetCustomAttribute<OverlayAttribute>().displayName}'");
            foreach (var id in overlay.toolbarElements)
            {
                // An id with no [EditorToolbarElement] class throws here; an id listed by two
                // overlays keeps only the later toggle in _toggles.
                var toggle = _toggles[id] = (EditorToolbarToggle)Activator.CreateInstance(elements[id], true);
                Console.WriteLine($"  {id} '{toggle.tooltip}' {(toggle.value ? "on" : "off")}, icon {toggle.icon?.name}");
            }
        }

        // Only static methods are scanned, because menu items and gizmo methods are invoked with a
        // null target.
        var methods = types.SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)).ToList();
        // The first parameter's type picks the components a gizmo method is called for; a
        // [DrawGizmo] method with no parameters throws here.
        _gizmoMethods = methods.Where(m => m.IsDefined(typeof(DrawGizmo)))
            .Select(m => (m, m.GetCustomAttribute<DrawGizmo>().drawOptions, m.GetParameters()[0].ParameterType)).ToList();
        foreach (var method in methods.Where(m => m.IsDefined(typeof(MenuItem))))
            _menuItems[method.GetCustomAttribute<MenuItem>().menuItem] = method;
        _editors = types.Where(t => t.IsDefined(typeof(CustomEditor))).ToList();
    }

    /// <summary>Does what one command says, then runs one editor frame.</summary>
    public void Run(string line)
    {
        Console.WriteLine("> " + line);
        var words = line.Split(' ', 2);
        var argument = words.Length > 1 ? words[1] : "";
        var last = argument.LastIndexOf(' ');
        // When a case's when clause fails, control falls to default. So an unknown toggle id, an
        // unparsable height, an unknown menu path or a pick with no space all print the
        // unknown-command line.
        switch (words[0])
        {
            case "open":
                Open(argument);
                break;
            case "select":
                // A name that no object has clears the selection; when names repeat, the first
                // object in _objects, in Read's pre-order, wins.
                Selection.activeGameObject = _objects.FirstOrDefault(o => o.name == argument);
                break;
            case "toggle" when _toggles.TryGetValue(argument, out var toggle):
                toggle.value = !toggle.value;
                Console.WriteLine($"{argument} {(toggle.value ? "on" : "off")}");
                break;
            case "drag" when float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out var height):
                Handles.dragHeight = height;
                break;
            case "menu" when _menuItems.TryGetValue(argument, out var menuItem):
                menuItem.Invoke(null, null);
                break;
            // The "#" is added because TryParseHtmlString expects it; last > 0 rules out a missing
            // or empty label.
            case "pick" when last > 0 && ColorUtility.TryParseHtmlString("#" + argument[(last + 1)..], out var colour):
                EditorGUILayout.pick = (argument[..last], colour);
                break;
            case "click":
                GUILayout.click = argument;
                break;
            default:
                Console.WriteLine($"Unknown command or argument: {line}");
                break;
        }
        Frame();
    }

    private void Open(string file)
    {
        var path = Path.Combine(_startFolder, file);
        if (!File.Exists(path))
        {
            Console.WriteLine($"No prefab file at {file}.");
            return;
        }
        // Objects of the previous prefab are dropped, so select and the gizmo loop see only the
        // new one.
        _objects.Clear();
        var root = Read(JObject.Parse(File.ReadAllText(path)), null);
        // prefabStageOpened listeners run before the root is selected, so they still see the
        // previous selection.
        PrefabStage.Open(root);
        Selection.activeGameObject = root;
    }

    /// <summary>Makes an object of the prefab file: its name, its components' fields, its children.</summary>
    private GameObject Read(JToken json, GameObject parent)
    {
        var go = new GameObject((string)json["name"]) { parent = parent };
        _objects.Add(go);
        // A missing components or children array counts as empty.
        foreach (var component in json["components"] ?? new JArray())
        {
            // The type is looked up by full name in every loaded assembly, and the first match
            // wins. An unknown type is reported and the object is kept without it; otherwise
            // Json.NET copies the component's JSON properties onto a new component.
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType((string)component["type"])).FirstOrDefault(t => t != null);
            if (type == null) Console.WriteLine($"No component type {component["type"]}.");
            else JsonConvert.PopulateObject(component.ToString(), go.AddComponent(type));
        }
        // Depth first, so _objects holds each parent before its children.
        foreach (var child in json["children"] ?? new JArray()) Read(child, go);
        return go;
    }

    /// <summary>An input pass when the user acts, then a repaint of the windows and the scene view.</summary>
    private void Frame()
    {
        // Input is pending while any of the three host fields is set; a control that takes its
        // input sets its field back to null.
        static bool InputPending() => EditorGUILayout.pick != null || GUILayout.click != null || Handles.dragHeight != null;

        if (InputPending())
        {
            // In a MouseUp pass, controls consume pending input, but GUI.Draw and the handle draws
            // print nothing.
            Event.current.type = EventType.MouseUp;
            foreach (var window in EditorWindow.openWindows) Call(() => EditorWindow.Message(window, "OnGUI"));
            Call(_sceneView.OnGUI);
            // If input is still pending after every window and the scene view had a pass, no drawn
            // control matched it.
            if (InputPending()) Console.WriteLine("No colour field, button or handle took that input.");
            // Clearing all three keeps unused input from firing in a later frame; the event type
            // then returns to Repaint for the drawing pass.
            EditorGUILayout.pick = null;
            GUILayout.click = null;
            Handles.dragHeight = null;
            Event.current.type = EventType.Repaint;
        }
        foreach (var window in EditorWindow.openWindows)
        {
            Console.WriteLine($"Window '{window.titleContent.text}'");
            Call(() => EditorWindow.Message(window, "OnGUI"));
        }

        Call(_sceneView.OnGUI);
        var selected = Selection.activeGameObject;
        // The inspector is rebuilt before OnSceneGUI, so a new selection gets its own inspector in
        // the same frame.
        if (selected != _inspected) Inspect(selected);
        // Message finds the method by reflection, so a private OnSceneGUI is called; an inspector
        // without one is skipped.
        if (Inspector != null) Call(() => EditorWindow.Message(Inspector, "OnSceneGUI"));
        foreach (var (method, flags, componentType) in _gizmoMethods)
        {
            foreach (var component in _objects.SelectMany(o => o.components).Where(componentType.IsInstanceOfType))
            {
                // Components on the selected object get Selected. All others, including children
                // of the selected object, get NonSelected | NotInSelectionHierarchy. So
                // DrawGizmo(GizmoType.Selected) runs only for the selected object's components,
                // and NonSelected only for the rest.
                var gizmoType = component.gameObject == selected ? GizmoType.Selected : GizmoType.NonSelected | GizmoType.NotInSelectionHierarchy;
                if ((flags & gizmoType) != 0) Call(() => method.Invoke(null, new object[] { component, gizmoType }));
            }
        }
    }

    /// <summary>
    /// With several matching components or editors, the last match becomes Inspector; a null
    /// selection or no match leaves it null.
    /// </summary>
    private void Inspect(GameObject selected)
    {
        _inspected = selected;
        Inspector = null;
        foreach (var component in selected?.components ?? new List<Component>())
        foreach (var type in _editors.Where(t => t.GetCustomAttribute<CustomEditor>().inspectedType.IsInstanceOfType(component)))
        {
            Inspector = (Editor)Activator.CreateInstance(type, true);
            Inspector.target = component;
        }
    }

    /// <summary>Logs an exception from the package's code and goes on, as the editor does.</summary>
    private static void Call(Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            // Reflective calls wrap exceptions in TargetInvocationException, so the inner
            // exception is printed to show the package's own exception type and message.
            var error = e is TargetInvocationException { InnerException: { } inner } ? inner : e;
            Console.WriteLine($"{error.GetType().Name}: {error.Message}");
        }
    }
}

public static class Program
{
    public static void Main()
    {
        var host = new EditorHost();
        // Blank lines and lines whose first character is '#' are skipped; the rest are trimmed
        // before Run.
        for (var line = Console.ReadLine(); line != null; line = Console.ReadLine())
            if (line.Trim().Length > 0 && !line.StartsWith('#')) host.Run(line.Trim());
    }
}
