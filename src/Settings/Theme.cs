/*
 * Serializable record that pairs a name with one fill colour for each of the eight colour
 * settings.
 */
using System;
using UnityEngine;

namespace TimberVisualiser.Settings;

[Serializable]
internal class Theme {
  public string Name;
  public Color OccupationFill;
  public Color OccupationSlicerFill;
  public Color BaseZFill;
  public Color PivotFill;
  public Color SizeFill;
  public Color EntranceFill;
  public Color TransputFill;
  public Color ClusterFill;
}
