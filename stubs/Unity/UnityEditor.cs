// Stand-in for the Unity editor's API (UnityEditor and its Overlays, Toolbars and SceneManagement
// namespaces, and the UIElements that the toolbar toggles use): not the real editor. Handles print
// one line per draw; the members marked "host" are how example/ plays the editor and its user.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UIElements;

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Class)]
    public class InitializeOnLoadAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class MenuItem : Attribute
    {
        public string menuItem;
        /// <summary>
        /// isValidateFunction and priority are ignored in this stub; in Unity a validate method
        /// decides whether its item is enabled, and priority orders the menu.
        /// </summary>
        public MenuItem(string itemName, bool isValidateFunction, int priority) => menuItem = itemName;
    }

    [Flags]
    public enum GizmoType { NotInSelectionHierarchy = 1, Selected = 4, NonSelected = 32 }

    [AttributeUsage(AttributeTargets.Method)]
    public class DrawGizmo : Attribute
    {
        public GizmoType drawOptions;
        public DrawGizmo(GizmoType gizmo) => drawOptions = gizmo;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CustomEditor : Attribute
    {
        public Type inspectedType;
        public CustomEditor(Type inspectedType) => this.inspectedType = inspectedType;
    }

    public class Editor
    {
        public UnityEngine.Object target;
    }

    /// <summary>The editor's preferences, kept in memory for this run.</summary>
    public static class EditorPrefs
    {
        private static readonly Dictionary<string, object> Store = new();

        private static T Get<T>(string key, T defaultValue) => Store.TryGetValue(key, out var v) && v is T t ? t : defaultValue;
        public static bool GetBool(string key, bool defaultValue) => Get(key, defaultValue);
        public static float GetFloat(string key, float defaultValue) => Get(key, defaultValue);
        public static string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public static void SetBool(string key, bool value) => Store[key] = value;
        public static void SetFloat(string key, float value) => Store[key] = value;
        public static void SetString(string key, string value) => Store[key] = value;
        public static void DeleteAll() => Store.Clear();
    }

    public static class AssetDatabase
    {
        /// <summary>The path is relative to the project's root, the current folder, and lies in Assets/
        /// or Packages/.</summary>
        public static T LoadAssetAtPath<T>(string assetPath) where T : UnityEngine.Object, new() =>
            (assetPath.StartsWith("Assets/") || assetPath.StartsWith("Packages/")) && File.Exists(assetPath) ? new T { name = Path.GetFileNameWithoutExtension(assetPath) } : null;

        // Assets are read from disk at each load, so there is nothing to refresh.
        public static void Refresh() { }
    }

    public static class Selection
    {
        public static GameObject activeGameObject { get; set; }
    }

    public class SceneView
    {
        public static event Action<SceneView> duringSceneGui;

        // The host repaints the scene view in every frame already.
        public static void RepaintAll() { }

        /// <summary>Host: one pass of the scene view's GUI.</summary>
        public void OnGUI() => duringSceneGui?.Invoke(this);
    }

    /// <summary>The renderer of the scene view's handles: each draw prints one line.</summary>
    public static class Handles
    {
        public delegate void CapFunction(int controlID, Vector3 position, Quaternion rotation, float size, EventType eventType);

        public static Color color { get; set; }

        /// <summary>Host: the height that the user drags the free-move handle to, in the next MouseUp pass.</summary>
        public static float? dragHeight;

        public static void DrawWireCube(Vector3 center, Vector3 size) => Draw($"Handles.DrawWireCube at {center} size {size}");
        public static void DrawLine(Vector3 p1, Vector3 p2) => Draw($"Handles.DrawLine {p1} to {p2}");

        /// <summary>
        /// In this stub snap is ignored and a drag changes only y; in Unity the handle follows the
        /// mouse freely.
        /// </summary>
        public static Vector3 FreeMoveHandle(Vector3 position, float size, Vector3 snap, CapFunction capFunction)
        {
            if (Event.current.type == EventType.MouseUp && dragHeight is { } height)
            {
                position.y = height;
                dragHeight = null;
                GUI.changed = true;
            }
            capFunction(0, position, Quaternion.identity, size, Event.current.type);
            return position;
        }

        public static void SphereHandleCap(int controlID, Vector3 position, Quaternion rotation, float size, EventType eventType) =>
            Draw(FormattableString.Invariant($"Handles.SphereHandleCap at {position} size {size:F2}"));

        private static void Draw(string line)
        {
            if (Event.current.type == EventType.Repaint) Console.WriteLine($"{line} colour {ColorUtility.ToHtmlStringRGBA(color)}");
        }
    }

    public static class EditorGUI
    {
        private static readonly Stack<bool> Checks = new();

        public static void BeginChangeCheck()
        {
            Checks.Push(GUI.changed);
            GUI.changed = false;
        }

        public static bool EndChangeCheck()
        {
            var changed = GUI.changed;
            GUI.changed = Checks.Pop() || changed;
            return changed;
        }
    }

    public static class EditorStyles
    {
        public static readonly GUIStyle label = new(), boldLabel = new();
    }

    public static class EditorGUILayout
    {
        /// <summary>Host: the colour that the user picks in the field under that label, in the next MouseUp pass.</summary>
        public static (string label, Color colour)? pick;

        private static string _label;

        public static Vector2 BeginScrollView(Vector2 scrollPosition) => scrollPosition;
        public static void EndScrollView() { }
        public static void BeginVertical(GUIStyle style) { }
        public static void EndVertical() { }
        public static void BeginHorizontal() { }
        public static void EndHorizontal() { }
        public static void Space() { }

        /// <summary>
        /// The value comes back unchanged, so no foldout opens or closes in this stub; in Unity a
        /// click toggles it.
        /// </summary>
        public static bool Foldout(bool foldout, string content, bool toggleOnLabelClick)
        {
            GUI.Draw($"Foldout '{content}' {(foldout ? "open" : "closed")}");
            return foldout;
        }

        public static void LabelField(string label, GUIStyle style)
        {
            _label = label;
            GUI.Draw($"Label '{label}'");
        }

        /// <summary>
        /// The GUIContent label is ignored: the field prints, and matches picks by, the label of
        /// the last LabelField drawn. Unity shows the label passed.
        /// </summary>
        public static Color ColorField(GUIContent label, Color value, bool showEyedropper, bool showAlpha, bool hdr)
        {
            if (Event.current.type == EventType.MouseUp && pick?.label == _label)
            {
                value = pick.Value.colour;
                pick = null;
                GUI.changed = true;
            }
            GUI.Draw($"ColorField '{_label}' {ColorUtility.ToHtmlStringRGBA(value)}");
            return value;
        }
    }

    public class EditorWindow
    {
        private static readonly List<EditorWindow> Windows = new();

        /// <summary>Host: the open windows, drawn in every frame.</summary>
        public static IReadOnlyList<EditorWindow> openWindows => Windows;

        public Vector2 minSize;
        public GUIContent titleContent;

        public static T GetWindow<T>(string title) where T : EditorWindow, new()
        {
            var window = Windows.OfType<T>().FirstOrDefault();
            if (window != null) return window;
            window = new T { titleContent = new GUIContent(title) };
            Windows.Add(window);
            Message(window, "OnEnable");
            return window;
        }

        /// <summary>Calls a message method such as OnEnable or OnGUI, whatever its access, as the editor does.</summary>
        public static void Message(object target, string method) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, null);
    }
}

namespace UnityEditor.Overlays
{
    [AttributeUsage(AttributeTargets.Class)]
    public class OverlayAttribute : Attribute
    {
        public string displayName;
        /// <summary>
        /// editorWindowType and defaultDisplay are ignored; in Unity they choose the window the
        /// overlay belongs to and whether it shows by default.
        /// </summary>
        public OverlayAttribute(Type editorWindowType, string displayName, bool defaultDisplay) => this.displayName = displayName;
    }

    public class ToolbarOverlay
    {
        public readonly string[] toolbarElements;
        protected ToolbarOverlay(params string[] toolbarElementIds) => toolbarElements = toolbarElementIds;
        public virtual void OnWillBeDestroyed() { }
    }
}

namespace UnityEditor.Toolbars
{
    [AttributeUsage(AttributeTargets.Class)]
    public class EditorToolbarElementAttribute : Attribute
    {
        public string id;
        public EditorToolbarElementAttribute(string id, params Type[] targetWindows) => this.id = id;
    }

    public class EditorToolbarToggle : VisualElement, INotifyValueChanged<bool>
    {
        private bool _value;
        public Texture2D icon;

        public bool value
        {
            get => _value;
            set
            {
                if (_value == value) return;
                var evt = new ChangeEvent<bool>(_value, value);
                _value = value;
                foreach (var callback in valueChangedCallbacks.OfType<EventCallback<ChangeEvent<bool>>>()) callback(evt);
            }
        }
    }
}

namespace UnityEditor.SceneManagement
{
    public class PrefabStage
    {
        public GameObject prefabContentsRoot { get; private set; }
        public static event Action<PrefabStage> prefabStageOpened;

        /// <summary>Host: opens a prefab's contents for editing.</summary>
        public static PrefabStage Open(GameObject root)
        {
            var stage = new PrefabStage { prefabContentsRoot = root };
            prefabStageOpened?.Invoke(stage);
            return stage;
        }
    }
}

namespace UnityEngine.UIElements
{
    public delegate void EventCallback<in TEventType>(TEventType evt);

    public class ChangeEvent<T>
    {
        public readonly T previousValue, newValue;
        public ChangeEvent(T previousValue, T newValue) { this.previousValue = previousValue; this.newValue = newValue; }
    }

    public interface INotifyValueChanged<T>
    {
        T value { get; set; }
    }

    public class VisualElement
    {
        public string tooltip;
        internal readonly List<Delegate> valueChangedCallbacks = new();
    }

    public class VisualTreeAsset : UnityEngine.Object
    {
        /// <summary>
        /// Returns an empty element with none of the asset's UXML tree, which Unity builds.
        /// </summary>
        public VisualElement Instantiate() => new();
    }

    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            ((VisualElement)control).valueChangedCallbacks.Add(callback);
            return true;
        }
    }
}
