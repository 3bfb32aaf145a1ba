/*
 * Checks the package's classes directly, without the host. It covers the occupation meshes built
 * for one voxel, the equality of reversed edges, how settings are stored in EditorPrefs behind
 * cached fields, and how themes are saved to and loaded from files under the current directory.
 * The settings and theme tests call Session.Reset first because the settings live in static state.
 */
using System.IO;
using System.Linq;
using Timberborn.BlockSystem;
using TimberVisualiser.BlockObjectVisualiser.MeshGeneration;
using TimberVisualiser.Settings;
using UnityEditor;
using UnityEngine;
using Xunit;

namespace Tests;

/// <summary>The rules that the jobs rest on, through the package's own classes.</summary>
public class PackageTests
{
    /// <summary>
    /// Builds the mesh for a single one-unit voxel. A MaxHeight of 1 reaches its top, so by default
    /// nothing is cut.
    /// </summary>
    private static Mesh Build(BlockOccupations occupation, float maxHeight = 1) =>
        new OccupationMeshBuilder().Build(new OccupationMeshProperties(Vector3Int.one, occupation) { MaxHeight = maxHeight });

    private static string Hex(Color colour) => ColorUtility.ToHtmlStringRGBA(colour);

    [Fact]
    public void OccupationMesh_FollowsTheTemplateAndTheCut()
    {
        var floor = Build(BlockOccupations.Floor);
        Assert.NotEmpty(floor.triangles);
        // A floor occupation stays a thin slab between 0 and 0.05.
        Assert.All(floor.vertices, v => Assert.InRange(v.y, 0f, 0.05f));

        var corners = Build(BlockOccupations.Corners);
        Assert.Equal(1f, corners.vertices.Max(v => v.y));
        // Every corner vertex lies within 0.21 of a voxel corner in both x and z.
        Assert.All(corners.vertices, v => Assert.True((v.x < 0.21f || v.x > 0.79f) && (v.z < 0.21f || v.z > 0.79f)));

        var cut = Build(BlockOccupations.Corners, 0.5f);
        // Cutting at 0.5 still leaves triangles, and no vertex rises above the cut.
        Assert.NotEmpty(cut.triangles);
        Assert.Equal(0.5f, cut.vertices.Max(v => v.y));

        // For these coordinates, GetVoxelOccupation returns None instead of throwing.
        Assert.Equal(BlockOccupations.None, OccupationTemplate.GetVoxelOccupation(new Vector3Int(3, 0, 0)));
        Assert.Equal(BlockOccupations.None, OccupationTemplate.GetVoxelOccupation(new Vector3Int(1, 5, 1)));
    }

    [Fact]
    public void Edge_ReversedIsEqualAndHashesTheSame()
    {
        // The same two endpoints in opposite order. Equals and GetHashCode must agree so that
        // hashed collections treat the two edges as one.
        var edge = new Edge(new Vector3(1, 2, 3), new Vector3(1, 2, 0));
        var reversed = new Edge(new Vector3(1, 2, 0), new Vector3(1, 2, 3));

        Assert.True(edge.Equals(reversed));
        Assert.Equal(edge.GetHashCode(), reversed.GetHashCode());
    }

    [Fact]
    public void VisualiserSettings_StoreAndReadBackAndResetOnlyTheColours()
    {
        Session.Reset();
        Assert.True(VisualiserSettings.ShowOccupation);
        Assert.Equal(Hex(DefaultSettings.OccupationFill), Hex(VisualiserSettings.OccupationFill));

        VisualiserSettings.PivotFill = new Color(1, 0, 0, 1);
        VisualiserSettings.ShowPivot = false;
        // The setters write to EditorPrefs straight away, storing a colour as an RGBA hex string.
        Assert.Equal("FF0000FF", EditorPrefs.GetString("TimberVisualiserSettings.PivotFill", null));
        Assert.False(EditorPrefs.GetBool("TimberVisualiserSettings.ShowPivot", true));
        // Clearing the cached field makes the next read load the value from EditorPrefs.
        typeof(VisualiserSettings).GetField("_pivotFill", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        Assert.Equal(new Color(1, 0, 0, 1), VisualiserSettings.PivotFill);

        VisualiserSettings.ResetSettings();
        Assert.Equal(Hex(DefaultSettings.PivotFill), Hex(VisualiserSettings.PivotFill));
        // ResetSettings restores the colours but leaves visibility switches such as ShowPivot as
        // they were.
        Assert.False(VisualiserSettings.ShowPivot);
    }

    [Fact]
    public void ThemeManager_SavesListsLoadsAndAppliesAThemeWithItsColours()
    {
        Session.Reset();
        var project = Directory.CreateTempSubdirectory().FullName;
        // Themes are saved under a path relative to the current directory, so a fresh temporary
        // directory isolates the files.
        Directory.SetCurrentDirectory(project);
        var colours = typeof(Theme).GetFields().Where(f => f.FieldType == typeof(Color)).ToList();
        var theme = new Theme { Name = "Dusk" };
        // Each colour field gets a distinct red value of index/8, so a field swapped on loading
        // would show up as a mismatch.
        foreach (var field in colours) field.SetValue(theme, new Color(colours.IndexOf(field) / 8f, 0.25f, 0.5f, 1));

        ThemeManager.Save(theme);
        Assert.Contains("\"OccupationFill\"", File.ReadAllText(Path.Combine(project, "Assets/Editor/TimberVisualiser/Data/Themes/Dusk.json")));
        var loaded = ThemeManager.Load("Dusk");
        // The fresh directory holds only the theme just saved.
        Assert.Equal("Dusk", Assert.Single(ThemeManager.GetAvailableThemes()).Name);
        Assert.Equal("Dusk", loaded.Name);
        Assert.Null(ThemeManager.Load("Missing"));

        ThemeManager.ApplyTheme(loaded);
        Assert.Equal(8, colours.Count);
        foreach (var field in colours)
        {
            Assert.Equal(field.GetValue(theme), field.GetValue(loaded));
            // Each theme colour field has a VisualiserSettings property of the same name, and
            // applying the theme sets it.
            Assert.Equal(field.GetValue(theme), typeof(VisualiserSettings).GetProperty(field.Name).GetValue(null));
        }
    }
}
