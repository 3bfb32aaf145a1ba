/*
 * These tests drive an EditorHost the way a user would, through the Session helpers. Start clears
 * static settings, events, windows and selection before launching a host, while Launch keeps the
 * settings already stored. Run sends commands and captures what the host prints to the console,
 * and LastFrame keeps only the lines after the last "> " prompt. Each assertion compares the text
 * of the printed draw calls and UI lines, so it depends on their exact number format.
 */
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Newtonsoft.Json.Linq;
using TimberVisualiser.Patches;
using TimberVisualiser.Settings;
using UnityEngine;
using Xunit;
using static Tests.Session;

namespace Tests;

/// <summary>The jobs, run through the host as a user runs them.</summary>
public class HostTests
{
    /// <summary>
    /// Matched by prefix because the rest of the line, such as the vertex counts and the slice
    /// height, varies between frames.
    /// </summary>
    private const string Occupation = "Gizmos.DrawMesh '' (";
    /// <summary>
    /// The exact size cube drawn for the sample. Tests use its presence to tell that block-object
    /// drawing is still on.
    /// </summary>
    private const string SizeCube = "Handles.DrawWireCube at (1.00, 1.00, 1.00) size (2.10, 2.10, 2.10) colour 86E8F5BF";
    private const string EntranceMarker = "Gizmos.DrawMesh 'EntranceMarkerBase' (0 vertices, 0 triangles) at (1.50, 0.05, -0.50) rotation (0.00, 0.00, 0.00, 1.00) colour 008099FF";
    private const string ClusterMarker = "Gizmos.DrawMesh 'MechanicalMarkerInput'";
    /// <summary>
    /// The prefix stops before the suffix, so it matches both the TransputCW and TransputCCW
    /// meshes.
    /// </summary>
    private const string Transput = "Gizmos.DrawMesh 'Transput";

    [Fact]
    public void EditorLoad_PatchSkipsTheInspectorAndCachesItsHover()
    {
        var (host, lines) = Start("open " + Sample);
        // Plants a known hover coordinate in the inspector's private field. The select command
        // should then copy it into the patch's cache rather than run the inspector.
        host.Inspector.GetType().GetField("_lastHoverCoords", BindingFlags.NonPublic | BindingFlags.Instance)
            .SetValue(host.Inspector, new Vector3Int(1, 2, 3));
        // Joining the open and select output lets the OnSceneGUI check below cover both commands.
        lines = lines.Concat(Run(host, "select SampleBuilding")).ToArray();

        Assert.True(Harmony.HasAnyPatches("com.example.timber-visualiser"));
        Assert.DoesNotContain(lines, l => l.Contains("BlockObjectInspector.OnSceneGUI"));
        Assert.Equal(new Vector3Int(1, 2, 3), BlockObjectLastHoverCache.LastHoverCoords);
    }

    [Fact]
    public void BlockObjectToolbar_StartsFromStoredSettingsStoresChangesAndStopsDrawing()
    {
        Reset();
        // Stored before Launch, which unlike Start does not reset, so the toolbar must pick the
        // value up from stored settings.
        VisualiserSettings.ShowPivot = false;
        var (host, lines) = Launch("open " + Sample);
        Assert.Contains("  SpecView/Pivot 'Pivot' off, icon Axis", lines);
        Assert.Contains("  SpecView/Size 'Size' on, icon Size", lines);
        Assert.DoesNotContain(lines, l => l.StartsWith("Handles.DrawLine"));

        var frame = LastFrame(Run(host, "toggle SpecView/Size"));
        Assert.False(VisualiserSettings.ShowSize);
        // Turning off Size removes only the size cube. The occupation mesh is still drawn.
        Assert.DoesNotContain(SizeCube, frame);
        Assert.Contains(frame, l => l.StartsWith(Occupation));

        frame = LastFrame(Run(host, "toggle SpecView/Enable"));
        Assert.False(VisualiserSettings.ShowBlockObjectVisualisations);
        // The Enable switch removes every Handles line, the occupation and the entrance. Transputs
        // remain because they belong to the mechanical toolbar.
        Assert.DoesNotContain(frame, l => l.StartsWith("Handles.") || l.StartsWith(Occupation) || l == EntranceMarker);
        Assert.Contains(frame, l => l.StartsWith(Transput));
    }

    [Fact]
    public void MechanicalToolbar_StartsFromStoredSettingsStoresChangesAndStopsDrawing()
    {
        Reset();
        VisualiserSettings.ShowTransputs = false;
        var (host, lines) = Launch("open " + Sample);
        Assert.Contains("  MechView/Transput 'Transputs' off, icon Input", lines);
        Assert.Contains("  MechView/Cluster 'Cluster' on, icon Gears", lines);
        Assert.DoesNotContain(lines, l => l.StartsWith(Transput));

        // Both toggles run in one call, so LastFrame reflects the state after both have applied.
        var frame = LastFrame(Run(host, "toggle MechView/Cluster", "toggle MechView/Transput"));
        Assert.False(VisualiserSettings.ShowCluster);
        Assert.True(VisualiserSettings.ShowTransputs);
        Assert.DoesNotContain(frame, l => l.StartsWith(ClusterMarker));
        Assert.Contains(frame, l => l.StartsWith(Transput));

        frame = LastFrame(Run(host, "toggle MechView/Enable"));
        Assert.False(VisualiserSettings.ShowMechanicalVisualisations);
        Assert.DoesNotContain(frame, l => l.StartsWith(Transput));
        // Turning off the mechanical view leaves the block-object size cube in place.
        Assert.Contains(SizeCube, frame);
    }

    [Fact]
    public void Occupation_IsCutAtTheSliceHandleWhichStartsAtFullHeightAndIsClamped()
    {
        static void AssertSlice(string[] frame, string height)
        {
            // The mesh's y range, the sphere handle and the flat wire cube must all follow the
            // same height.
            Assert.Contains(frame, l => l.StartsWith(Occupation) && l.EndsWith($"y 0.00 to {height}) at (0.00, 0.00, 0.00) rotation (0.00, 0.00, 0.00, 1.00) colour FFD52A40"));
            Assert.Contains($"Handles.SphereHandleCap at (-0.40, {height}, -0.40) size 0.20 colour 2AFF4740", frame);
            Assert.Contains($"Handles.DrawWireCube at (1.00, {height}, 1.00) size (2.80, 0.00, 2.80) colour 2AFF4740", frame);
        }

        var (host, lines) = Start("open " + Sample);
        // On open, the slice starts at the sample's full height of 2.00.
        AssertSlice(lines, "2.00");
        AssertSlice(LastFrame(Run(host, "drag 1.5")), "1.50");
        // A drag of 9 is clamped to the full height of 2.00, and a drag of -1 is clamped to 0.00.
        AssertSlice(LastFrame(Run(host, "drag 9")), "2.00");
        AssertSlice(LastFrame(Run(host, "drag -1")), "0.00");
        // Reopening the prefab returns the slice to full height instead of keeping the earlier
        // 0.00.
        AssertSlice(LastFrame(Run(host, "open " + Sample)), "2.00");
    }

    [Fact]
    public void BaseZPivotSizeAndEntrance_AreDrawnWhereTheSpecificationPutsThem()
    {
        var frame = Start("open " + Sample).lines;

        Assert.Contains("Handles.DrawWireCube at (1.00, 0.00, 1.00) size (2.40, 0.00, 2.40) colour 86A6F5BF", frame);
        // The three pivot axes each span 2 units through (1.00, 0.50, 1.00), one along x, one
        // along y and one along z.
        Assert.Contains("Handles.DrawLine (0.00, 0.50, 1.00) to (2.00, 0.50, 1.00) colour FF752ABF", frame);
        Assert.Contains("Handles.DrawLine (1.00, -0.50, 1.00) to (1.00, 1.50, 1.00) colour FF752ABF", frame);
        Assert.Contains("Handles.DrawLine (1.00, 0.50, 0.00) to (1.00, 0.50, 2.00) colour FF752ABF", frame);
        Assert.Contains(SizeCube, frame);
        Assert.Contains(EntranceMarker, frame);

        // Index 1 holds the CustomPivot component, as the edit further down shows. Without it, no
        // pivot lines and no NullReferenceException should appear, but the size cube is still
        // drawn.
        frame = Start("open " + Prefab(json => ((JArray)json["components"]).RemoveAt(1))).lines;
        Assert.Contains(SizeCube, frame);
        Assert.DoesNotContain(frame, l => l.StartsWith("Handles.DrawLine") || l.StartsWith("NullReferenceException"));
        // Index 0 holds the Entrance and BaseZ data. Removing it must not throw either.
        frame = Start("open " + Prefab(json => ((JArray)json["components"]).RemoveAt(0))).lines;
        Assert.DoesNotContain(frame, l => l.StartsWith("NullReferenceException"));
    }

    [Fact]
    public void TransputAndClusterMarkers_ArePlacedAndTurnedByDirection()
    {
        var frame = Start("open " + Sample).lines;

        Assert.Contains("Gizmos.DrawMesh 'TransputCW' (0 vertices, 0 triangles) at (0.50, 0.50, 0.00) rotation (0.00, 0.00, -0.00, -1.00) colour FF752AFF", frame);
        Assert.Contains("Gizmos.DrawMesh 'TransputCCW' (0 vertices, 0 triangles) at (1.50, 2.00, 1.50) rotation (0.71, 0.00, 0.00, 0.71) colour FF752AFF", frame);
        // Five cluster markers in the cluster colour, of which two have their exact placement
        // checked below.
        Assert.Equal(5, frame.Count(l => l.StartsWith(ClusterMarker) && l.EndsWith("colour 00C8C8FF")));
        Assert.Contains(ClusterMarker + " (0 vertices, 0 triangles) at (0.00, 0.50, 0.50) rotation (0.00, 0.71, 0.00, 0.71) colour 00C8C8FF", frame);
        Assert.Contains(ClusterMarker + " (0 vertices, 0 triangles) at (1.50, 1.00, 1.50) rotation (0.71, 0.00, 0.00, 0.71) colour 00C8C8FF", frame);

        // The child gets a copy of the first component with BaseZ set to 3.
        frame = Start("open " + Prefab(json => json["children"][0]["components"] = new JArray(new JObject((JObject)json["components"][0]) { ["BaseZ"] = 3 }))).lines;
        Assert.Equal(2, frame.Count(l => l.StartsWith("Gizmos.DrawMesh 'TransputCW' (0 vertices, 0 triangles) at (0.50, 0.50, 0.00)")));
        // No coordinate of -2.50 may appear. That value is the 0.50 height shifted down by the
        // child's BaseZ of 3.
        Assert.DoesNotContain(frame, l => l.Contains(", -2.50, "));
    }

    [Fact]
    public void Selection_NoneDrawsNothingAndAChildStillDrawsTheBuilding()
    {
        var (host, _) = Start("open " + Sample);

        // With nothing selected, no lines follow the command's prompt.
        Assert.Empty(LastFrame(Run(host, "select Nothing")));
        // Selecting the child object still draws the whole building.
        var frame = LastFrame(Run(host, "select Model"));
        Assert.Contains(SizeCube, frame);
        Assert.Contains(frame, l => l.StartsWith(Occupation));
        Assert.Equal(2, frame.Count(l => l.StartsWith(Transput)));
    }

    [Fact]
    public void Specification_WithoutEntranceOrCustomPivot_DrawsNoMarkerAndPivotsAtTheShiftedCentre()
    {
        var prefab = Prefab(json =>
        {
            // Disabling the entrance, raising BaseZ to 1 and dropping the custom pivot all happen
            // together in one edited copy.
            json["components"][0]["Entrance"]["HasEntrance"] = false;
            json["components"][0]["BaseZ"] = 1;
            json["components"][1]["CustomPivot"]["HasCustomPivot"] = false;
        });
        var frame = Start("open " + prefab).lines;

        Assert.DoesNotContain(frame, l => l.Contains("EntranceMarkerBase"));
        // Without a custom pivot, the centre lies at y -1.00 instead of 0.50, and the vertical
        // axis runs from -2.00 to 0.00.
        Assert.Contains("Handles.DrawLine (0.00, -1.00, 1.00) to (2.00, -1.00, 1.00) colour FF752ABF", frame);
        Assert.Contains("Handles.DrawLine (1.00, -2.00, 1.00) to (1.00, 0.00, 1.00) colour FF752ABF", frame);
    }

    [Fact]
    public void Transput_WithAnUnsupportedDirection_Throws()
    {
        // The second transput specification gets a direction value that the code does not accept.
        var frame = Start("open " + Prefab(json => json["components"][2]["TransputSpecifications"][1]["Direction3D"] = 7)).lines;

        // The host prints the exception as a line instead of stopping, so the test reads it from
        // the output.
        Assert.Contains(frame, l => l.StartsWith("ArgumentOutOfRangeException: Unsupported direction: 7"));
    }

    [Fact]
    public void Host_UnknownCommandOrMissingFile_SaysSoAndGoesOn()
    {
        // The host reports the bad command and the missing file and goes on, and the last command
        // still draws.
        var lines = Start("bogus", "open missing.json", "open " + Sample).lines;

        Assert.Contains("Unknown command or argument: bogus", lines);
        Assert.Contains("No prefab file at missing.json.", lines);
        Assert.Contains(SizeCube, lines);
    }

    [Fact]
    public void SettingsWindow_PicksAColourAndResetsOnlyOnConfirm()
    {
        var (host, lines) = Start("open " + Sample, "menu TimberVisualiser/Settings");
        Assert.Contains("  Foldout 'Mechanical' open", lines);
        Assert.Contains("  ColorField 'Pivot' FF752ABF", lines);

        // Picking a colour stores it and redraws the pivot lines in that colour within the same
        // frame.
        var frame = LastFrame(Run(host, "pick Pivot FF0000FF"));
        Assert.Equal("FF0000FF", ColorUtility.ToHtmlStringRGBA(VisualiserSettings.PivotFill));
        Assert.Contains("  ColorField 'Pivot' FF0000FF", frame);
        Assert.Contains("Handles.DrawLine (0.00, 0.50, 1.00) to (2.00, 0.50, 1.00) colour FF0000FF", frame);

        frame = LastFrame(Run(host, "click Reset All Settings"));
        Assert.Contains("  [Confirm]", frame);
        // Cancelling the confirmation leaves the picked colour as it was.
        Run(host, "click Cancel");
        Assert.Equal("FF0000FF", ColorUtility.ToHtmlStringRGBA(VisualiserSettings.PivotFill));

        // Confirming restores all eight colour fields to their defaults.
        frame = LastFrame(Run(host, "click Reset All Settings", "click Confirm"));
        Assert.Equal(8, frame.Count(l => l.StartsWith("  ColorField")));
        Assert.Contains("  ColorField 'Pivot' FF752ABF", frame);
        Assert.Equal(ColorUtility.ToHtmlStringRGBA(DefaultSettings.PivotFill), ColorUtility.ToHtmlStringRGBA(VisualiserSettings.PivotFill));
    }
}
