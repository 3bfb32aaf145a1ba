/*
 * Reads the private _lastHoverCoords field from an inspector instance by reflection, looking it up
 * on the instance's runtime type.
 */
using HarmonyLib;
using Newtonsoft.Json;
using System;
using UnityEngine;

namespace TimberVisualiser.Patches
{
    /// <summary>
    /// Provides helper methods to safely access internal members of BlockObjectInspector.
    /// </summary>
    public abstract class BlockObjectInspectorAccessor
    {
        public static Vector3Int? GetLastHoverCoords(object blockObjectInspectorInstance)
        {
            if (blockObjectInspectorInstance == null)
                throw new ArgumentNullException(nameof(blockObjectInspectorInstance));

            var type = blockObjectInspectorInstance.GetType();
            var field = AccessTools.Field(type, "_lastHoverCoords");

            // A missing field throws instead of returning null, so null means only that the field
            // held no coordinates.
            if (field == null)
                throw new InvalidOperationException("Field '_lastHoverCoords' not found.");

            // A boxed Vector3Int or null unboxes to Vector3Int?; a field of another type throws
            // InvalidCastException.
            return (Vector3Int?)field.GetValue(blockObjectInspectorInstance);
        }
    }
}
