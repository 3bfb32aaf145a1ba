using UnityEditor;
using UnityEngine;
using HarmonyLib;
using System.Reflection;

namespace TimberVisualiser
{
    /// <summary>
    /// Runs on Unity Editor load to initialize Harmony patches.
    /// </summary>
    [InitializeOnLoad]
    public class HarmonyInitializer
    {
        // Static constructor that runs when Unity loads the editor
        static HarmonyInitializer()
        {
            // Initialize Harmony with a unique ID for your mod (you can change it)
            var harmony = new Harmony("com.example.timber-visualiser");

            // Apply all patches in this assembly
            harmony.PatchAll();

            // Log success
            Debug.Log("Harmony patches applied.");

            // Log where the executing assembly was loaded from
            string executingAssemblyLocation = Assembly.GetExecutingAssembly().Location;
            // The path is logged so it can be checked which copy of the assembly the editor
            // actually loaded.
            Debug.Log("Executing Assembly Location: " + executingAssemblyLocation);

            // To force a refresh of the scene or anything you need to after patching
            AssetDatabase.Refresh();
        }
    }
}
