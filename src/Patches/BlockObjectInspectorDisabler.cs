using HarmonyLib;
using System.Reflection;
using UnityEngine;

namespace TimberVisualiser.Patches
{
    // Prevents BlockObjectInspector's OnSceneGUI method from running.
    // This includes stopping it from updating the _lastHoverCoords field,
    // which is used for block hover highlighting.
    [HarmonyPatch]
    public static class BlockObjectInspectorDisabler
    {
        /// <summary>
        /// The inspector type is found by name because it is not referenced at compile time; if the
        /// lookup returns null, the method lookup has no type to search.
        /// </summary>
        private static MethodBase TargetMethod()
        {
            var type = AccessTools.TypeByName("Timberborn.BlockSystem.Editor.BlockObjectInspector");
            return AccessTools.Method(type, "OnSceneGUI");
        }

        /// <summary>
        /// Returning false makes Harmony skip the original OnSceneGUI entirely.
        /// </summary>
        private static bool Prefix()
        {
            return false; // Skip the original method
        }

        /// <summary>
        /// The postfix still runs after a skipped original, so it copies whatever hover coordinates
        /// the field already holds into the cache; a null value leaves the cache untouched.
        /// </summary>
        private static void Postfix(object __instance)
        {
            Vector3Int? originalCoords = BlockObjectInspectorAccessor.GetLastHoverCoords(__instance);

            if (originalCoords.HasValue)
                BlockObjectLastHoverCache.LastHoverCoords = originalCoords;
        }
    }
}
