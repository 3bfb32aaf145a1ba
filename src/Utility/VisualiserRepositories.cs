using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace TimberVisualiser.Utility;

/// <summary>
/// Loads packaged assets by their path under Packages/, so these paths only resolve when the
/// package is installed under that name.
/// </summary>
internal static class VisualiserRepositories {
  private const string IconPath =
    "Packages/com.battery.timber-visualiser/Data/Icons/";

  private const string MeshPath =
    "Packages/com.battery.timber-visualiser/Data/Meshes/";

  private const string UIPath =
    "Packages/com.battery.timber-visualiser/Data/Views/";

  /// <summary>
  /// The name is given without extension; ".fbx" is appended, e.g. "Cube" loads "Cube.fbx" in the
  /// Meshes folder.
  /// </summary>
  public static Mesh GetMesh(string meshName) {
    return AssetDatabase.LoadAssetAtPath<Mesh>($"{MeshPath}{meshName}.fbx");
  }

  public static Texture2D GetTexture(string textureName) {
    return AssetDatabase.LoadAssetAtPath<Texture2D>($"{IconPath}{textureName}.png");
  }

  public static VisualElement GetVisualElement(string name) {
    // If no view exists at this path, tree is null and Instantiate fails.
    var tree = AssetDatabase.LoadAssetAtPath<VisualTreeAsset>($"{UIPath}{name}.uxml");
    return tree.Instantiate();
  }
}
