// Stand-in for the Unity engine's UnityEngine namespace (maths, objects, logging, colours, JSON and
// the Gizmos renderer): not the real engine. Gizmos print one line per draw instead of rendering.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3 : IEquatable<Vector3>
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static readonly Vector3 zero = new(0, 0, 0);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);
        /// <summary>
        /// This stub compares exactly; Unity's == on Vector3 treats vectors within a tiny distance
        /// as equal.
        /// </summary>
        public static bool operator ==(Vector3 a, Vector3 b) => a.Equals(b);
        public static bool operator !=(Vector3 a, Vector3 b) => !a.Equals(b);
        public bool Equals(Vector3 other) => x == other.x && y == other.y && z == other.z;
        public override bool Equals(object obj) => obj is Vector3 other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public struct Vector3Int : IEquatable<Vector3Int>
    {
        public int x, y, z;
        public Vector3Int(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
        public static readonly Vector3Int one = new(1, 1, 1);
        public static readonly Vector3Int right = new(1, 0, 0), left = new(-1, 0, 0);
        public static readonly Vector3Int up = new(0, 1, 0), down = new(0, -1, 0);
        public static readonly Vector3Int forward = new(0, 0, 1), back = new(0, 0, -1);
        public static Vector3Int operator +(Vector3Int a, Vector3Int b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static implicit operator Vector3(Vector3Int v) => new(v.x, v.y, v.z);
        public static bool operator ==(Vector3Int a, Vector3Int b) => a.Equals(b);
        public static bool operator !=(Vector3Int a, Vector3Int b) => !a.Equals(b);
        public bool Equals(Vector3Int other) => x == other.x && y == other.y && z == other.z;
        public override bool Equals(object obj) => obj is Vector3Int other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static readonly Quaternion identity = new(0, 0, 0, 1);

        /// <summary>Rotates about z, then x, then y, by angles in degrees.</summary>
        public static Quaternion Euler(float x, float y, float z)
        {
            double r = Math.PI / 360;
            double cx = Math.Cos(x * r), sx = Math.Sin(x * r), cy = Math.Cos(y * r), sy = Math.Sin(y * r);
            double cz = Math.Cos(z * r), sz = Math.Sin(z * r);
            return new((float)(sx * cy * cz + cx * sy * sz), (float)(cx * sy * cz - sx * cy * sz),
                (float)(cx * cy * sz - sx * sy * cz), (float)(cx * cy * cz + sx * sy * sz));
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2}, {3:F2})", x, y, z, w);
    }

    public struct Color : IEquatable<Color>
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static bool operator ==(Color x, Color y) => x.Equals(y);
        public static bool operator !=(Color x, Color y) => !x.Equals(y);
        public bool Equals(Color other) => r == other.r && g == other.g && b == other.b && a == other.a;
        public override bool Equals(object obj) => obj is Color other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(r, g, b, a);
    }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGBA(Color c) =>
            string.Concat(new[] { c.r, c.g, c.b, c.a }.Select(v => ((int)Math.Round(Math.Clamp(v, 0f, 1f) * 255)).ToString("X2")));

        /// <summary>Reads "#RRGGBB" or "#RRGGBBAA".</summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = default;
            var hex = htmlString?.TrimStart('#') ?? "";
            // Unity also reads three- and four-digit hex and colour names such as "red"; in this
            // stub only six or eight hex digits succeed.
            if (hex.Length == 6) hex += "FF";
            if (hex.Length != 8 || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v)) return false;
            color = new Color((v >> 24) / 255f, (v >> 16 & 255) / 255f, (v >> 8 & 255) / 255f, (v & 255) / 255f);
            return true;
        }
    }

    /// <summary>Writes and reads the public fields of an object, as the engine's serialiser does.</summary>
    public static class JsonUtility
    {
        private class PublicFields : DefaultContractResolver
        {
            /// <summary>
            /// Only public instance fields are used; Unity's JsonUtility also writes private fields
            /// marked [SerializeField].
            /// </summary>
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                objectType.GetFields(BindingFlags.Public | BindingFlags.Instance).Cast<MemberInfo>().ToList();
        }

        private static readonly JsonSerializerSettings Settings = new() { ContractResolver = new PublicFields() };

        public static string ToJson(object obj, bool prettyPrint) =>
            JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);

        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, Settings);
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public class Object
    {
        public string name;
        /// <summary>
        /// True for any non-null reference; in Unity a destroyed object also converts to false.
        /// </summary>
        public static implicit operator bool(Object o) => o is not null;
    }

    public class Texture2D : Object { }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = Array.Empty<Vector3>();
        public int[] triangles { get; set; } = Array.Empty<int>();
        public int vertexCount => vertices.Length;
        // Normals, bounds and vertex order matter only to a real renderer.
        public void RecalculateNormals() { }
        public void RecalculateBounds() { }
        public void Optimize() { }
    }

    public class Component : Object
    {
        public GameObject gameObject;
    }

    public class GameObject : Object
    {
        public GameObject parent;
        public readonly List<Component> components = new();

        public GameObject(string name) => this.name = name;

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        /// <summary>Looks at this object, then each of its parents in turn.</summary>
        public Component GetComponentInParent(Type type)
        {
            for (var go = this; go != null; go = go.parent)
                if (go.components.FirstOrDefault(type.IsInstanceOfType) is { } found) return found;
            return null;
        }

        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class IconAttribute : Attribute
    {
        /// <summary>
        /// The icon path is ignored; in Unity it sets the script's icon in the editor.
        /// </summary>
        public IconAttribute(string path) { }
    }

    /// <summary>The renderer of the scene view: each draw prints one line.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawMesh(Mesh mesh) => DrawMesh(mesh, Vector3.zero);
        public static void DrawMesh(Mesh mesh, Vector3 position) => DrawMesh(mesh, position, Quaternion.identity);

        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation)
        {
            if (mesh == null) throw new ArgumentNullException(nameof(mesh));
            var heights = mesh.vertexCount == 0 ? "" : string.Format(CultureInfo.InvariantCulture,
                ", y {0:F2} to {1:F2}", mesh.vertices.Min(v => v.y), mesh.vertices.Max(v => v.y));
            Console.WriteLine($"Gizmos.DrawMesh '{mesh.name}' ({mesh.vertexCount} vertices, {mesh.triangles.Length / 3} triangles{heights}) at {position} rotation {rotation} colour {ColorUtility.ToHtmlStringRGBA(color)}");
        }

        public static void DrawLine(Vector3 from, Vector3 to) =>
            Console.WriteLine($"Gizmos.DrawLine {from} to {to} colour {ColorUtility.ToHtmlStringRGBA(color)}");
    }
}
