/*
 * Holds one shared, nullable grid coordinate; null means none is stored.
 */
using UnityEngine;

namespace TimberVisualiser.Patches;

public static class BlockObjectLastHoverCache {
  public static Vector3Int? LastHoverCoords;
}
