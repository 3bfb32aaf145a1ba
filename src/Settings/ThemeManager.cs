/*
 * Stores colour themes as indented JSON files in one editor folder, named after each theme, and
 * reads them back with Unity's JsonUtility. ApplyTheme copies a theme's eight fill colours into
 * VisualiserSettings; nothing here copies settings back into a theme.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace TimberVisualiser.Settings
{
    internal static class ThemeManager
    {
        private const string ThemeDirectory = "Assets/Editor/TimberVisualiser/Data/Themes/";
        
        // Save the given theme to disk
        public static void Save(Theme theme)
        {
            // The folder is created on the first save so WriteAllText has somewhere to write; a
            // file with the same theme name is overwritten.
            if (!Directory.Exists(ThemeDirectory))
                Directory.CreateDirectory(ThemeDirectory);

            var json = JsonUtility.ToJson(theme, true);
            File.WriteAllText($"{ThemeDirectory}/{theme.Name}.json", json);

            NotifyThemeSaved(theme.Name);
        }

        private static void NotifyThemeSaved(string name) => Debug.Log($"Theme '{name}' saved.");

        public static Theme Load(string themeName)
        {
            var path = $"{ThemeDirectory}/{themeName}.json";
            // A missing file logs a warning and returns null, so callers must check the result.
            if (!File.Exists(path))
            {
                Debug.LogWarning($"Theme '{themeName}' not found at {path}.");
                return null;
            }

            var json = File.ReadAllText(path);
            return JsonUtility.FromJson<Theme>(json);
        }

        public static List<Theme> GetAvailableThemes()
        {
            var themes = new List<Theme>();
            // A missing folder means no themes rather than an error.
            if (!Directory.Exists(ThemeDirectory))
                return themes;

            var files = Directory.GetFiles(ThemeDirectory, "*.json");
            foreach (var file in files)
            {
                var json = File.ReadAllText(file);
                var theme = JsonUtility.FromJson<Theme>(json);
                // Results follow whatever order GetFiles returns, and files that parse to null are
                // left out.
                if (theme != null)
                    themes.Add(theme);
            }

            return themes;
        }
        
        /// <summary>
        /// theme must not be null, because its fields are read directly; only VisualiserSettings
        /// changes here.
        /// </summary>
        public static void ApplyTheme(Theme theme)
        {
            // Update VisualiserSettings with theme values
            VisualiserSettings.OccupationFill = theme.OccupationFill;
            VisualiserSettings.OccupationSlicerFill = theme.OccupationSlicerFill;
            VisualiserSettings.BaseZFill = theme.BaseZFill;
            VisualiserSettings.PivotFill = theme.PivotFill;
            VisualiserSettings.SizeFill = theme.SizeFill;
            VisualiserSettings.EntranceFill = theme.EntranceFill;
            
            VisualiserSettings.TransputFill = theme.TransputFill;
            VisualiserSettings.ClusterFill = theme.ClusterFill;
            
            Debug.Log($"Theme '{theme.Name}' applied.");
        }
    }
}
