/*
 * Small extension helpers: GetTransparent scales only alpha, so alpha 0.8 with multiplier 0.5
 * gives 0.4; the vector helpers swap y and z, and CorrectFromBaseZ subtracts an offset from y, so
 * applied after the swap it lowers what was the z value.
 */
using UnityEngine;

namespace TimberVisualiser.Utility;

internal static class VisualiserFunctions {
  public static Color GetTransparent(Color color, float multiplier) {
    return new Color(color.r, color.g, color.b, color.a * multiplier);
  }

  public static Vector3 TimberbornToUnityVector(this Vector3 vector) {
    return new Vector3(vector.x, vector.z, vector.y);
  }

  public static Vector3Int TimberbornToUnityVector(this Vector3Int vector) {
    return new Vector3Int(vector.x, vector.z, vector.y);
  }

  public static Vector3 CorrectFromBaseZ(this Vector3 vector, float baseZ) {
    return new Vector3(vector.x, vector.y - baseZ, vector.z);
  }

  public static Vector3Int CorrectFromBaseZ(this Vector3Int vector, int baseZ) {
    return new Vector3Int(vector.x, vector.y - baseZ, vector.z);
  }
}
