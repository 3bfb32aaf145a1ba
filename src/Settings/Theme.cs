using System;
using UnityEngine;

namespace TimberVisualiser.Settings;

/// <summary>
/// A named set of the eight fill colours that VisualiserSettings exposes.
/// </summary>
[Serializable]
internal class Theme {
  /// <summary>
  /// Used only as a label; the other members line up one to one with the colour settings.
  /// </summary>
  public string Name { get; set; }
  public Color OccupationFill { get; set; }
  public Color OccupationSlicerFill { get; set; }
  public Color BaseZFill { get; set; }
  public Color PivotFill { get; set; }
  public Color SizeFill { get; set; }
  public Color EntranceFill { get; set; }
  public Color TransputFill { get; set; }
  public Color ClusterFill { get; set; }
}
