/*
 * Editor window for editing the visualiser's fill colours, opened from the
 * TimberVisualiser/Settings menu. The colours sit in static fields that LoadColours copies from
 * VisualiserSettings when the window is enabled or after a reset. On every OnGUI pass each colour
 * is shown in a colour field and written straight back to VisualiserSettings, and then all scene
 * views repaint so changes appear at once. A two-step button guards the reset of all settings.
 */
using UnityEditor;
using UnityEngine;

namespace TimberVisualiser.Settings
{
    /// <summary>
    /// All state is static, so it is shared by every instance of the window and kept while the
    /// editor domain stays loaded.
    /// </summary>
    internal class VisualiserSettingsWindow : EditorWindow
    {
        /// <summary>
        /// True from pressing the reset button until Cancel or Confirm is chosen; it decides which
        /// controls are drawn.
        /// </summary>
        private static bool _showResetConfirmation;
        private static bool _blockObjectFoldout = true;
        private static bool _mechanicalFoldout = true;
        private static Vector2 _scrollPos;
        
        /// <summary>
        /// Working copies shown by the colour fields; changes made elsewhere to VisualiserSettings
        /// reach them only when LoadColours runs.
        /// </summary>
        private static Color _occupationFill;
        private static Color _occupationSlicerFill;
        private static Color _baseZFill;
        private static Color _pivotFill;
        private static Color _sizeFill;
        private static Color _entranceFill;
        
        private static Color _transputFill;
        private static Color _clusterFill;

        
        /// <summary>
        /// GetWindow opens the window or focuses an existing one; the priority of 1 sets its place
        /// in the menu.
        /// </summary>
        [MenuItem("TimberVisualiser/Settings", false, 1)]
        private static void ShowSettingsWindow()
        {
            GetWindow<VisualiserSettingsWindow>("Visualiser Settings");
        }

        /// <summary>
        /// Re-reading the colours on enable keeps the fields in step with settings changed while
        /// the window was closed.
        /// </summary>
        protected void OnEnable()
        {
            minSize = new Vector2(300, 200);
            LoadColours();
        }

        protected void OnGUI()
        {
            // Create the frame styles
            var headerBoxStyle = new GUIStyle(GUI.skin.box)
            {
                border = new RectOffset(2, 2, 2, 2), // 2px darker frame
            };
            var confirmationBoxStyle = new GUIStyle(GUI.skin.box)
            {
                border = new RectOffset(4, 4, 4, 4), // 4px darker frame
            };
            var confirmationLabelStyle = new GUIStyle(EditorStyles.label)
            {
                wordWrap = true
            };
            
            // Every Begin call below is paired with its End call in the same pass; an unbalanced
            // layout group makes IMGUI report layout errors.
            _scrollPos = EditorGUILayout.BeginScrollView(_scrollPos);
            
            _blockObjectFoldout = EditorGUILayout.Foldout(_blockObjectFoldout, "Block Object", true);
            if (_blockObjectFoldout)
            {
                EditorGUILayout.BeginVertical(headerBoxStyle);
                EditorGUILayout.LabelField("Occupation", EditorStyles.boldLabel);
                // The arguments after the colour turn the eyedropper on, alpha editing on and HDR
                // off. The label is empty because the bold heading above names the field.
                _occupationFill = EditorGUILayout.ColorField(new GUIContent(""), _occupationFill, true, true, false);
                // Written back on every pass, not only on change, so VisualiserSettings always
                // matches what the window shows.
                VisualiserSettings.OccupationFill = _occupationFill;
                EditorGUILayout.EndVertical();

                EditorGUILayout.BeginVertical(headerBoxStyle);
                EditorGUILayout.LabelField("Occupation Slicer", EditorStyles.boldLabel);
                _occupationSlicerFill =
                    EditorGUILayout.ColorField(new GUIContent(""), _occupationSlicerFill, true, true, false);
                VisualiserSettings.OccupationSlicerFill = _occupationSlicerFill;
                EditorGUILayout.EndVertical();

                EditorGUILayout.BeginVertical(headerBoxStyle);
                EditorGUILayout.LabelField("Base Z", EditorStyles.boldLabel);
                _baseZFill = EditorGUILayout.ColorField(new GUIContent(""), _baseZFill, true, true, false);
                VisualiserSettings.BaseZFill = _baseZFill;
                EditorGUILayout.EndVertical();

                EditorGUILayout.BeginVertical(headerBoxStyle);
                EditorGUILayout.LabelField("Pivot", EditorStyles.boldLabel);
                _pivotFill = EditorGUILayout.ColorField(new GUIContent(""), _pivotFill, true, true, false);
                VisualiserSettings.PivotFill = _pivotFill;
                EditorGUILayout.EndVertical();

                EditorGUILayout.BeginVertical(headerBoxStyle);
                EditorGUILayout.LabelField("Size", EditorStyles.boldLabel);
                _sizeFill = EditorGUILayout.ColorField(new GUIContent(""), _sizeFill, true, true, false);
                VisualiserSettings.SizeFill = _sizeFill;
                EditorGUILayout.EndVertical();

                EditorGUILayout.BeginVertical(headerBoxStyle);
                EditorGUILayout.LabelField("Entrance", EditorStyles.boldLabel);
                _entranceFill = EditorGUILayout.ColorField(new GUIContent(""), _entranceFill, true, true, false);
                VisualiserSettings.EntranceFill = _entranceFill;
                EditorGUILayout.EndVertical();
            }
            
            _mechanicalFoldout = EditorGUILayout.Foldout(_mechanicalFoldout, "Mechanical", true);
            if (_mechanicalFoldout)
            {
                EditorGUILayout.BeginVertical(headerBoxStyle);
                EditorGUILayout.LabelField("Transput", EditorStyles.boldLabel);
                _transputFill = EditorGUILayout.ColorField(new GUIContent(""), _transputFill, true, true, false);
                VisualiserSettings.TransputFill = _transputFill;
                EditorGUILayout.EndVertical();

                EditorGUILayout.BeginVertical(headerBoxStyle);
                EditorGUILayout.LabelField("Cluster", EditorStyles.boldLabel);
                _clusterFill = EditorGUILayout.ColorField(new GUIContent(""), _clusterFill, true, true, false);
                VisualiserSettings.ClusterFill = _clusterFill;
                EditorGUILayout.EndVertical();
            }

            // The reset button and the confirmation box are never drawn together, so a single
            // click cannot reset.
            if (!_showResetConfirmation)
            {
                if (GUILayout.Button("Reset All Settings"))
                {
                    _showResetConfirmation = true;
                }
            }
            else
            {
                EditorGUILayout.BeginVertical(confirmationBoxStyle);
                EditorGUILayout.LabelField(
                    "Resetting all setting will return the colours and intensities of all fields to their initial state.",
                    confirmationLabelStyle);
                EditorGUILayout.LabelField("This cannot be undone. Are you sure?", EditorStyles.boldLabel);
                EditorGUILayout.BeginHorizontal();
                if (GUILayout.Button("Cancel"))
                {
                    _showResetConfirmation = false;
                }

                if (GUILayout.Button("Confirm"))
                {
                    // LoadColours must follow the reset; otherwise the next pass would write the
                    // old cached colours back into VisualiserSettings and undo it.
                    VisualiserSettings.ResetSettings();
                    LoadColours();
                    _showResetConfirmation = false;
                }

                EditorGUILayout.EndHorizontal();
                EditorGUILayout.EndVertical();
            }

            EditorGUILayout.Space();

            EditorGUILayout.EndScrollView();

            // Scene views are redrawn after every pass so visualisations pick up new colours
            // immediately.
            SceneView.RepaintAll();
        }

        /// <summary>
        /// Copies all eight colours; a new colour setting needs a matching static field, a line
        /// here and a block in OnGUI.
        /// </summary>
        private static void LoadColours()
        {
            _occupationFill = VisualiserSettings.OccupationFill;
            _occupationSlicerFill = VisualiserSettings.OccupationSlicerFill;
            _baseZFill = VisualiserSettings.BaseZFill;
            _pivotFill = VisualiserSettings.PivotFill;
            _sizeFill = VisualiserSettings.SizeFill;
            _entranceFill = VisualiserSettings.EntranceFill;
            
            _transputFill = VisualiserSettings.TransputFill;
            _clusterFill = VisualiserSettings.ClusterFill;
        }
    }
}
