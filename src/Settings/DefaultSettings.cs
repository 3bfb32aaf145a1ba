/*
 * Supplies the fallback values VisualiserSettings passes to its EditorPrefs reads, so any key that
 * was never saved yields these. The toggles are compile-time constants, while the colours are
 * static readonly because Color is a struct and cannot be const; each colour is given as RGBA
 * floats in the 0–1 range. ResetSettings copies only the colours back, never the booleans.
 */
using UnityEngine;

namespace TimberVisualiser.Settings;

public static class DefaultSettings {
  #region Boolean Settings

  public const bool ShowBlockObjectVisualisations = true;
  public const bool ShowOccupation = true;
  public const bool ShowBaseZ = true;
  public const bool ShowPivot = true;
  public const bool ShowSize = true;
  public const bool ShowEntrance = true;
  public const bool ShowMechanicalVisualisations = true;
  public const bool ShowTransputs = true;
  public const bool ShowCluster = true;

  #endregion

  #region Color Settings

  // Alpha 100%
  public static readonly Color EntranceFill = new(0.0f, 0.5f, 0.6f, 1f);

  // Alpha 100%
  public static readonly Color TransputFill = new(1f, 0.4587275f, 0.164705f, 1f);

  // Alpha 100%
  public static readonly Color ClusterFill = new(0.0f, 0.7830189f, 0.7830189f, 1f);

  // Alpha 25%
  public static readonly Color OccupationFill = new(1f, 0.8352942f, 0.1647059f, 0.25f);

  // Alpha 25%
  public static readonly Color OccupationSlicerFill = new(0.1647059f, 1f, 0.2778577f, 0.25f);

  // Alpha 75%
  public static readonly Color BaseZFill = new(0.5254902f, 0.651867f, 0.9607843f, 0.75f);

  // Alpha 75%
  public static readonly Color PivotFill = new(1f, 0.4587275f, 0.164705f, 0.75f);

  // Alpha 75%
  public static readonly Color SizeFill = new(0.5254902f, 0.909804f, 0.9607844f, 0.75f);

  #endregion
}
