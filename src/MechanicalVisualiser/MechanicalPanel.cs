using Timberborn.BlockSystem;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEditor;
using UnityEditor.Toolbars;
using UnityEditor.Overlays;
using Timberborn.MechanicalSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Timberborn.Coordinates;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace TimberVisualiser.MechanicalVisualiser
{
    /// <summary>
    /// The 'Mechanical Visualiser' panel shown when the block is selected within the build section of the game.
    /// </summary>
    [Overlay(typeof(SceneView), "Mechanical Visualiser", true)]
    [Icon("Packages/com.battery.timber-visualiser/Data/Icons/Gears.png")]
    internal class MechanicalPanel : ToolbarOverlay
    {
        // Element IDs for toggles
        private const string _enableToggleID = "MechView/Enable";
        private const string _transputToggleID = "MechView/Transput";
        private const string _clusterToggleID = "MechView/Cluster";

        // Selected block state
        private static BlockObject _blockObject;
        private static bool _hasBlockObject;
        private static TransputSpecificationsProvider _transputSpecification;
        private static bool _hasTransputSpecification;
        private static bool _hasClusterConnectableBlocks;

        // Gizmo meshes
        private static Mesh _mechanicalMarkerInputMesh;
        private static Mesh _transputCWMesh;
        private static Mesh _transputCCWMesh;

        // Visibility settings
        private static bool _showVisualisations;
        private static bool _showTransputs;
        private static bool _showCluster;

        // Cluster materials list
        static List<ConnectableBlockJson> _clusterConnectableBlocks = new List<ConnectableBlockJson>();

        /// <summary>
        /// The three IDs passed to the base must match the EditorToolbarElement IDs below, or the
        /// toggles do not appear.
        /// </summary>
        public MechanicalPanel() : base(_enableToggleID, _transputToggleID, _clusterToggleID)
        {
            LoadMeshes();
            LoadSettings();
        }

        /// <summary>
        /// Loads mechanical marker meshes from static repository: VisualiserRepositories.
        /// </summary>
        private static void LoadMeshes()
        {
            _mechanicalMarkerInputMesh = Utility.VisualiserRepositories.GetMesh("MechanicalMarkerInput");
            _transputCWMesh = Utility.VisualiserRepositories.GetMesh("TransputCW");
            _transputCCWMesh = Utility.VisualiserRepositories.GetMesh("TransputCCW");
        }

        /// <summary>
        /// Loads the visualiser settings to show/hide gizmos accordingly.
        /// </summary>
        private static void LoadSettings()
        {
            _showVisualisations = Settings.VisualiserSettings.ShowMechanicalVisualisations;
            _showTransputs = Settings.VisualiserSettings.ShowTransputs;
            _showCluster = Settings.VisualiserSettings.ShowCluster;

        }

        /// <summary>
        /// Enables 'Mechanical Visualiser' panel when an item is selected.
        /// </summary>
        [DrawGizmo(GizmoType.Selected | GizmoType.NonSelected)]
        public static void DrawGizmos(BlockObject blockObject, GizmoType aGizmoType) { 

            // Check there is a selection and visuals are enabled before drawing
            if (Selection.activeGameObject == null || !Selection.activeGameObject || !_showVisualisations)
            {
                return;
            }

            // The selected building's block is kept in a static field and read later to find BaseZ
            // when positioning markers, whichever block this callback was handed.
            _blockObject = Selection.activeGameObject.GetComponentInParent<BlockObject>();

            if (_blockObject == null)
            {
                _hasBlockObject = false;
            }
            else
            {
                _hasBlockObject = true;
            }
            
            if (_showTransputs)
            {
                DrawTransputs(Selection.activeGameObject);
            }

            if (_showCluster)
            {
                DrawCluster(Selection.activeGameObject);
            }
        }

        /// <summary>
        /// Draws the transput visuals of the selected object.
        /// </summary>
        private static void DrawTransputs(GameObject activeObj)
        {
            // Searched upward from the selection, so selecting a child of the building still finds
            // its specifications.
            _transputSpecification = activeObj.GetComponentInParent<TransputSpecificationsProvider>();

            if (_transputSpecification == null)
            {
                _hasTransputSpecification = false;
            }
            else
            {
                _hasTransputSpecification = true;
            }

            // draw visuals
            if (_hasTransputSpecification)
            {
                DrawTransputGizmos();
            }
        }

        private static void DrawCluster(GameObject activeObj)
        {
            // Rebuilt on every gizmo draw through reflection and a JSON round trip, so this cost
            // is paid each time the scene view repaints.
            _clusterConnectableBlocks = GetClusterConnectableBlocks(activeObj);

            if (_clusterConnectableBlocks.Count > 0)
            {
                _hasClusterConnectableBlocks = true;
            }
            else
            {
                _hasClusterConnectableBlocks = false;
            }

            // draw visuals
            if (_hasClusterConnectableBlocks)
            {
                DrawClusterGizmos();
            }
        }

        /// <summary>
        /// Returns an empty list, never null, when the type, the component or the property value is
        /// missing, so callers can check Count directly.
        /// </summary>
        private static List<ConnectableBlockJson> GetClusterConnectableBlocks(GameObject instance)
        {

            // Load the assembly containing ClusterElementSpecification
            var clustersAssembly = Assembly.Load("Timberborn.Clusters");

            // Get the type using its full name with namespace
            var type = clustersAssembly.GetType("Timberborn.Clusters.ClusterElementSpecification");
            if (type == null)
            {
                return new List<ConnectableBlockJson>();
            }

            // Searched upward like the transput lookup, so a child selection still resolves to the
            // building's cluster component.
            Component component = instance.GetComponentInParent(type);

            if (!component)
            {
                return new List<ConnectableBlockJson>();
            }

            // only the ConnectableBlocks property is needed
            PropertyInfo connectableBlocksProperty = type.GetProperty("ConnectableBlocks", BindingFlags.Public | BindingFlags.Instance);

            // Get the property value
            object propertyValue = connectableBlocksProperty?.GetValue(component);

            if (propertyValue == null)
            {
                return new List<ConnectableBlockJson>();
            }

            // The value is wrapped under a "connectableBlocks" key so it can be deserialised into
            // the wrapper's list field of that name.
            string json = "{\"connectableBlocks\": " + JsonConvert.SerializeObject(propertyValue) + "}";

            // Deserialize into a wrapper class
            var connectableBlocksWrapper = JsonConvert.DeserializeObject<ConnectableBlockWrapper>(json);

            // This may be null if the JSON has no usable list, and DrawCluster then fails when it
            // reads Count.
            return connectableBlocksWrapper.connectableBlocks;
        }
        [Serializable]
        public class ConnectableBlockWrapper
        {
            public List<ConnectableBlockJson> connectableBlocks;

            /// <summary>
            /// Json.NET binds the "connectableBlocks" value to this constructor parameter by name.
            /// </summary>
            public ConnectableBlockWrapper(List<ConnectableBlockJson> connectableBlocks) => this.connectableBlocks = connectableBlocks;
        }

        /// <summary>
        /// Draws gizmos of transputs for mechanical panel.
        /// </summary>
        private static void DrawTransputGizmos()
        {
            // One colour is set before the loop, so every transput marker shares it.
            Gizmos.color = Settings.VisualiserSettings.TransputFill;

            foreach (var transput in _transputSpecification.TransputSpecifications)
            {

                // calculate corrected position for gizmo
                var (position, rotation) = MechanicalMarkerPosition(transput);

                // determine the correct mesh
                Mesh currentGizmoMesh;
                // A ReverseRotation transput uses the counter-clockwise mesh; all others use the
                // clockwise one.
                if (transput.ReverseRotation)
                {
                    currentGizmoMesh = _transputCCWMesh;
                }
                else
                {
                    currentGizmoMesh = _transputCWMesh;
                }

                // draw gizmo in editor
                Gizmos.DrawMesh(currentGizmoMesh, position, rotation);
            }
        }

        /// <summary>
        /// Draws gizmos of cluster elements. 
        /// </summary>
        private static void DrawClusterGizmos()
        {
            // One colour is set before the loop, so every cluster marker shares it.
            Gizmos.color = Settings.VisualiserSettings.ClusterFill;

            foreach (ConnectableBlockJson connectableBlock in _clusterConnectableBlocks)
            {
                var markerPositions = MechanicalMarkerPositions(connectableBlock);

                foreach((var position, var rotation) in markerPositions)
                {
                    Gizmos.DrawMesh(_mechanicalMarkerInputMesh, position, rotation);
                }
            }
        }

        /// <summary>
        /// Calculates the correct world position for the mechanical marker gizmo of 
        /// each transput element. Keeps the gizmo positioned correctly within each 
        /// block's BaseZ.
        /// </summary>
        /// <param name="transput"></param>
        /// <returns></returns>
        private static (Vector3 position, Quaternion rotation) MechanicalMarkerPosition(TransputSpecification transput)
        {
            // get the position of the block + the given offset for the direction marker
            Vector3 position = Utility.VisualiserFunctions.TimberbornToUnityVector(transput.Offset) + new Vector3(0.5f, 0.5f, 0f);

            // determine the block's base Z
            int blockZ = _hasBlockObject ? _blockObject.BaseZ : 0;

            // assign the correct position and rotation based on the direction of the mechanical marker
            //// what way is the mechanical marker facing
            var (directionPosition, rotation) = DirectionPositionAndRotation(transput.Direction3D);
            position = position + directionPosition;

            return (Utility.VisualiserFunctions.CorrectFromBaseZ(position, blockZ), rotation);
        }
        /// <summary>
        /// Calculates multiple mechanical marker positions for cluster gizmos.
        /// </summary>
        /// <param name="connectableBlock"></param>
        /// <returns></returns>
        private static (Vector3 position, Quaternion rotation)[] MechanicalMarkerPositions(ConnectableBlockJson connectableBlock)
        {
            // block position
            Vector3Int coords = new Vector3Int(
                connectableBlock.Coordinates.x,
                connectableBlock.Coordinates.y, 
                connectableBlock.Coordinates.z);

            // determine the block's base Z
            int blockZ = _hasBlockObject ? _blockObject.BaseZ : 0;

            // Same corner-to-centre shift and BaseZ correction as for transputs, applied once per
            // block; the direction offsets are added afterwards.
            Vector3 pos = Utility.VisualiserFunctions.CorrectFromBaseZ(
                Utility.VisualiserFunctions.TimberbornToUnityVector(coords) + new Vector3(0.5f, 0.5f, 0f),
                blockZ
            );

            // Create a list to store the new markers
            List<(Vector3 position, Quaternion rotation)> locations = new List<(Vector3 position, Quaternion rotation)>();

            // Helper function to check if bit is set and add it to the locations list
            void AddLocationIf(Directions3D direction, Vector3 offset, Quaternion rotation)
            {
                if ((connectableBlock.ConnectableDirections & (int)direction) != 0)
                {
                    locations.Add((pos + offset, rotation));
                }
            }

            // List of directions and their corresponding offset and rotation
            AddLocationIf(Directions3D.Down, new Vector3(0, 0f, 0f), Quaternion.Euler(0, 360, 0));
            AddLocationIf(Directions3D.Left, new Vector3(-0.5f, 0f, 0.5f), Quaternion.Euler(0, 90, 0));
            AddLocationIf(Directions3D.Up, new Vector3(0f, 0f, 1f), Quaternion.Euler(0, 180, 0));
            AddLocationIf(Directions3D.Right, new Vector3(0.5f, 0f, 0.5f), Quaternion.Euler(0, -90, 0));
            AddLocationIf(Directions3D.Bottom, new Vector3(0f, -0.5f, 0.5f), Quaternion.Euler(-90, 0, 0));
            AddLocationIf(Directions3D.Top, new Vector3(0f, 0.5f, 0.5f), Quaternion.Euler(90, 0, 0));

            // Convert the list back to an array before returning
            return locations.ToArray();
        }



        /// <summary>
        /// Calculates the correct position and rotation of the mechanical marker 
        /// gizmo, dependent on what direction it is facing. 
        /// </summary>
        /// <param name="direction"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        static (Vector3 position, Quaternion rotation) DirectionPositionAndRotation(Direction3D direction)
        {
            // A direction outside the six listed faces throws, which stops the drawing of the
            // remaining transputs.
            return direction switch
            {
                Direction3D.Down => (new Vector3(0f, 0f, 0f), Quaternion.Euler(0, 360, 0)),
                Direction3D.Left => (new Vector3(-0.5f, 0f, 0.5f), Quaternion.Euler(0, 90, 0)),
                Direction3D.Up => (new Vector3(0f, 0f, 1f), Quaternion.Euler(0, 180, 0)),
                Direction3D.Right => (new Vector3(0.5f, 0f, 0.5f), Quaternion.Euler(0, -90, 0)),
                Direction3D.Bottom => (new Vector3(0f, -0.5f, 0.5f), Quaternion.Euler(-90, 0, 0)),
                Direction3D.Top => (new Vector3(0f, 0.5f, 0.5f), Quaternion.Euler(90, 0, 0)),
                _ => throw new ArgumentOutOfRangeException(nameof(direction), $"Unsupported direction: {direction}")
            };
        }

        #region Visual Elements

        // LEFT BUTTONS

        #region EnableToggle
        /// <summary>
        /// Mechanical Visualiser toggle and the functions for it.
        /// </summary>
        [EditorToolbarElement(_enableToggleID, typeof(SceneView))]
        private sealed class EnableToggle : EditorToolbarToggle
        {
            public const string ID = _enableToggleID;

            public EnableToggle()
            {
                // The starting state comes from the saved setting, and each change is written
                // straight back so it is remembered.
                this.value = _showVisualisations;
                this.tooltip = "Enable Visuals";
                this.icon = Utility.VisualiserRepositories.GetTexture("Eye");
                this.RegisterValueChangedCallback(evt =>
                {
                    _showVisualisations = evt.newValue;
                    Settings.VisualiserSettings.ShowMechanicalVisualisations = _showVisualisations;
                });
            }
        }
        #endregion

        // RIGHT BUTTONS

        #region TransputToggle
        /// <summary>
        /// Mechanical Transput toggle and the functions for it.
        /// </summary>
        [EditorToolbarElement(_transputToggleID, typeof(SceneView))]
        private sealed class MechanicalTransputToggle : EditorToolbarToggle
        {
            public const string ID = _transputToggleID;

            public MechanicalTransputToggle()
            {
                // Starts from the saved setting; each change is written straight back to it.
                this.value = _showTransputs;
                this.tooltip = "Transputs";
                this.icon = Utility.VisualiserRepositories.GetTexture("Input");
                this.RegisterValueChangedCallback(evt =>
                {
                    _showTransputs = evt.newValue;
                    Settings.VisualiserSettings.ShowTransputs = _showTransputs;
                });
            }
        }
        #endregion
        #region ClusterToggle
        /// <summary>
        /// Cluster toggle and the functions for it.
        /// </summary>
        [EditorToolbarElement(_clusterToggleID, typeof(SceneView))]
        private sealed class MechanicalClusterToggle : EditorToolbarToggle
        {
            public const string ID = _clusterToggleID;

            public MechanicalClusterToggle()
            {
                // Starts from the saved setting; each change is written straight back to it.
                this.value = _showCluster;
                this.tooltip = "Cluster";
                this.icon = Utility.VisualiserRepositories.GetTexture("Gears");
                this.RegisterValueChangedCallback(evt =>
                {
                    _showCluster = evt.newValue;
                    Settings.VisualiserSettings.ShowCluster = _showCluster;
                });
            }
        }
        #endregion
        #endregion
    }
}
