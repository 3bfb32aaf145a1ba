/*
 * Adds a Scene view toolbar overlay with six toggles that switch block-object visual aids on and
 * off, and draws those aids for the selected object. Each toggle writes its state to a static flag
 * and to VisualiserSettings, and the flags are read back from VisualiserSettings when the panel is
 * built. On every Scene view GUI event, OnSceneGUI finds the BlockObject and PlaceableBlockObject
 * on the selection or its parents and caches them in static fields, then draws the handle-based
 * aids: occupation slicer, base Z, pivot and size. The static DrawGizmos hook reads the same
 * cached fields to draw the occupation mesh and entrance marker. The slicer height lives in
 * HandleHeight, which OccupationMesh reads on each rebuild.
 */
using JetBrains.Annotations;

using System;
using System.Linq;

using Timberborn.BlockSystem;

using TimberVisualiser.BlockObjectVisualiser;
using TimberVisualiser.BlockObjectVisualiser.MeshGeneration;
using TimberVisualiser.Settings;
using TimberVisualiser.Utility;

using UnityEditor;
using UnityEditor.Overlays;
using UnityEditor.SceneManagement;
using UnityEditor.Toolbars;

using UnityEngine;
using UnityEngine.UIElements;

using Gizmos = UnityEngine.Gizmos;

namespace TimberVisualiser.BlockObjectVisualiser
{
    [Icon("Packages/com.battery.timber-visualiser/Data/Icons/Grid.png")]
    [Overlay(typeof(SceneView), "Block Object Visualiser", true)]
    internal class BlockObjectPanel : ToolbarOverlay
    {
        /// <summary>
        /// The six toggle IDs tie this toolbar to the nested toggle classes through their
        /// EditorToolbarElement attributes.
        /// </summary>
        public BlockObjectPanel() : base(EnableToggle.ID, OccupationToggle.ID, BaseZToggle.ID, PivotToggle.ID, SizeToggle.ID, EntranceToggle.ID)
        {
            // The toggles take their starting value from the static flags, so the flags are filled
            // from the stored settings here.
            LoadSettings();

            // Opening a prefab only requests a slicer reset, which DoSliceHandle applies on its
            // next call.
            PrefabStage.prefabStageOpened += OnPrefabStageOpened;

            // OnSceneGUI runs for every Scene view GUI event and does both the selection lookup
            // and the handle drawing.
            SceneView.duringSceneGui += OnSceneGUI;

            LoadMeshes();
        }

        /// <summary>
        /// Both subscriptions are removed when the editor destroys this toolbar, so no handler is
        /// left behind.
        /// </summary>
        public override void OnWillBeDestroyed()
        {
            SceneView.duringSceneGui -= OnSceneGUI;
            PrefabStage.prefabStageOpened -= OnPrefabStageOpened;
            base.OnWillBeDestroyed();
        }

        private static GameObject _activeObject;
        /// <summary>
        /// These are static so the static gizmo hook can read what OnSceneGUI found; they keep
        /// their last values while nothing is selected, because OnSceneGUI returns before updating
        /// them.
        /// </summary>
        private static BlockObject _blockObject;
        private static bool _hasBlockObject;
        private static PlaceableBlockObject _placeableBlockObject;
        private static bool _hasPlaceableBlockObject;

        private static Mesh[] _occupationMeshes;
        /// <summary>
        /// This is loaded once in the constructor and drawn at the entrance cell by
        /// DrawEntranceGizmos.
        /// </summary>
        private static Mesh _entranceMeshBase;

        /// <summary>
        /// Every toggle follows the same pattern: it starts from its static flag, and on change it
        /// updates that flag, which drawing reads, and VisualiserSettings, which a newly built
        /// panel reads back.
        /// </summary>
        [UsedImplicitly]
        [EditorToolbarElement(ID, typeof(SceneView))]
        sealed class EnableToggle : EditorToolbarToggle
        {
            /// <summary>
            /// This master toggle gates every other aid, because OnSceneGUI and DrawGizmos both
            /// return early while it is off.
            /// </summary>
            public const string ID = "SpecView/Enable";

            public EnableToggle()
            {
                value = _showVisualisations;

                tooltip = "Enable Visuals";
                icon = VisualiserRepositories.GetTexture("Eye");

                this.RegisterValueChangedCallback(evt =>
                {
                    _showVisualisations = evt.newValue;
                    VisualiserSettings.ShowBlockObjectVisualisations = _showVisualisations;
                });
            }
        }

        [UsedImplicitly]
        [EditorToolbarElement(ID, typeof(SceneView))]
        sealed class OccupationToggle : EditorToolbarToggle
        {
            public const string ID = "SpecView/Occupation";

            public OccupationToggle()
            {
                value = _showOccupation;

                tooltip = "Occupation";
                icon = VisualiserRepositories.GetTexture("CubeIcon");

                this.RegisterValueChangedCallback(evt =>
                {
                    _showOccupation = evt.newValue;
                    VisualiserSettings.ShowOccupation = _showOccupation;
                });
            }
        }

        [UsedImplicitly]
        [EditorToolbarElement(ID, typeof(SceneView))]
        sealed class BaseZToggle : EditorToolbarToggle
        {
            public const string ID = "SpecView/BaseZ";

            public BaseZToggle()
            {
                value = _showBaseZ;

                tooltip = "Base Z";
                icon = VisualiserRepositories.GetTexture("Bottom");

                this.RegisterValueChangedCallback(evt =>
                {
                    _showBaseZ = evt.newValue;
                    VisualiserSettings.ShowBaseZ = _showBaseZ;
                });
            }
        }

        [UsedImplicitly]
        [EditorToolbarElement(ID, typeof(SceneView))]
        sealed class PivotToggle : EditorToolbarToggle
        {
            public const string ID = "SpecView/Pivot";

            public PivotToggle()
            {
                value = _showPivot;
                tooltip = "Pivot";
                icon = VisualiserRepositories.GetTexture("Axis");

                this.RegisterValueChangedCallback(evt =>
                {
                    _showPivot = evt.newValue;
                    VisualiserSettings.ShowPivot = _showPivot;
                });
            }
        }

        [UsedImplicitly]
        [EditorToolbarElement(ID, typeof(SceneView))]
        sealed class SizeToggle : EditorToolbarToggle
        {
            public const string ID = "SpecView/Size";

            public SizeToggle()
            {
                value = _showSize;
                tooltip = "Size";
                icon = VisualiserRepositories.GetTexture("Size");

                this.RegisterValueChangedCallback(evt =>
                {
                    _showSize = evt.newValue;
                    VisualiserSettings.ShowSize = _showSize;
                });
            }
        }

        [UsedImplicitly]
        [EditorToolbarElement(ID, typeof(SceneView))]
        sealed class EntranceToggle : EditorToolbarToggle
        {
            public const string ID = "SpecView/Entrance";

            public EntranceToggle()
            {
                value = _showEntrance;
                tooltip = "Entrance";
                icon = VisualiserRepositories.GetTexture("Door");

                this.RegisterValueChangedCallback(evt =>
                {
                    _showEntrance = evt.newValue;
                    VisualiserSettings.ShowEntrance = _showEntrance;
                });
            }
        }

        /// <summary>
        /// The height is not set here but in DoSliceHandle, where the BlockObject found for the
        /// selection is known.
        /// </summary>
        private static void OnPrefabStageOpened(PrefabStage prefabStage)
        {
            Debug.Log($"Prefab '{prefabStage.prefabContentsRoot.name}' opened. (Sent from BlockObjectPanel)");
            _shouldResetHandle = true;
        }

        private static void LoadSettings()
        {
            _showVisualisations = VisualiserSettings.ShowBlockObjectVisualisations;
            _showOccupation = VisualiserSettings.ShowOccupation;
            _showBaseZ = VisualiserSettings.ShowBaseZ;
            _showPivot = VisualiserSettings.ShowPivot;
            _showSize = VisualiserSettings.ShowSize;
            _showEntrance = VisualiserSettings.ShowEntrance;
        }

        private static void LoadMeshes()
        {
            _entranceMeshBase = VisualiserRepositories.GetMesh("EntranceMarkerBase");
        }

        void OnSceneGUI(SceneView sceneView)
        {
            var go = Selection.activeGameObject;
            if (!go) return;

            // GetComponentInParent also checks the selected object itself, so selecting a child of
            // a block object still finds it; both lookups rerun on every event, so a change of
            // selection is picked up at once.
            _placeableBlockObject = go.GetComponentInParent<PlaceableBlockObject>();
            _hasPlaceableBlockObject = _placeableBlockObject != null;

            _blockObject = go.GetComponentInParent<BlockObject>();
            _hasBlockObject = _blockObject != null;

            // Every draw step below reads _blockObject, and the pivot also reads
            // _placeableBlockObject, so each runs only when what it reads is found.
            if (!(_hasBlockObject && _showVisualisations)) return;

            // Entrance is missing from this list because it is drawn as a gizmo in DrawGizmos.
            if (_showOccupation) DoSliceHandle();
            if (_showBaseZ) DrawBaseZ();
            if (_showPivot && _hasPlaceableBlockObject) DrawCustomPivot();
            if (_showSize) DrawSize();
        }

        /// <summary>
        /// The slicer handle sits at x = z = -0.4, just outside the footprint's corner, and
        /// DrawSliceUI widens its rectangle by the same 0.4 on each side so the handle rests on the
        /// rectangle's corner.
        /// </summary>
        static Vector3 _handleOrigin = new (-.4f, 0, -.4f);
        /// <summary>
        /// Slicer height in Unity units, kept between 0 and the object's height; it stays 0 until a
        /// prefab stage opens and DoSliceHandle resets it to the full height.
        /// </summary>
        public static float HandleHeight { get; private set; }
        private static bool _shouldResetHandle;

        private void DoSliceHandle()
        {
            // After a prefab opens, the slicer jumps to the top of the object, the Unity y of the
            // block size; a size whose Unity y is 3 puts the handle at height 3.
            if (_shouldResetHandle)
            {
                HandleHeight = _blockObject.BlocksSpecification.Size.TimberbornToUnityVector().y;
                _shouldResetHandle = false;
            }

            Handles.color = VisualiserSettings.OccupationSlicerFill;

            ProcessHandleMovement();
            DrawSliceUI();
        }

        void ProcessHandleMovement()
        {
            EditorGUI.BeginChangeCheck();

            // The handle can be dragged in any direction, but only its y is kept, because x and z
            // are rebuilt from _handleOrigin on every draw.
            var newPos = Handles.FreeMoveHandle(new (_handleOrigin.x, HandleHeight, _handleOrigin.z), .2f, Vector3.zero, Handles.SphereHandleCap);

            if (!EditorGUI.EndChangeCheck()) return;

            // Clamped to the object's height; with height 3, a drag to 4.2 gives 3 and a drag to
            // -1 gives 0.
            HandleHeight = Math.Clamp(newPos.y, 0, _blockObject.BlocksSpecification.Size.TimberbornToUnityVector().y);
        }

        private void DrawSliceUI()
        {
            var matrixCellSize = _blockObject.BlocksSpecification.Size;
            // Size.y is used on the z axis here, and the rectangle is centred on the footprint at
            // the slicer height.
            var pos = new Vector3(matrixCellSize.x / 2f, HandleHeight, matrixCellSize.y / 2f);
            // Subtracting twice the negative origin adds 0.8, so a 2 by 3 footprint gives a 2.8 by
            // 3.8 rectangle centred at (1, h, 1.5), whose corner at (-0.4, -0.4) meets the handle.
            var scale = new Vector3(matrixCellSize.x + -2 * _handleOrigin.x, 0, matrixCellSize.y + -2 * _handleOrigin.z);

            Handles.DrawWireCube(pos, scale);
        }

        [UsedImplicitly]
        [DrawGizmo(GizmoType.Selected | GizmoType.NotInSelectionHierarchy)]
        public static void DrawGizmos(BlockObject blockObject, GizmoType aGizmoType)
        {
            var go = Selection.activeGameObject;
            if (!go) return;

            // The !_blockObject test uses Unity's object check, so a destroyed cached component
            // also stops drawing.
            if (!_blockObject || !_showVisualisations) return;

            if (_showOccupation) DrawOccupationGizmos();
            if (_showEntrance) DrawEntranceGizmos();

        }

        static OccupationMesh _occupationMesh;
        private static void DrawOccupationGizmos()
        {
            // The mesh object is created on first use and kept, but it is rebuilt on every gizmo
            // pass so it follows the current selection and slicer height.
            _occupationMesh ??= new OccupationMesh();
            _occupationMesh.Regenerate(_blockObject);

            _occupationMesh.DrawOccupation();
        }

        static void DrawEntranceGizmos()
        {
            // Objects without an entrance draw nothing.
            if (!_blockObject.Entrance.HasEntrance) return;

            Gizmos.color = VisualiserSettings.EntranceFill;

            // Adding 0.5 on x and z centres the marker in the entrance cell, and 0.05 lifts it
            // just above the floor.
            var pos = _blockObject.Entrance.Coordinates.TimberbornToUnityVector() + new Vector3(.5f, .05f, .5f);
            Gizmos.DrawMesh(_entranceMeshBase, pos);
        }

        private static bool _showVisualisations;
        private static bool _showOccupation;
        private static bool _showBaseZ;
        private static bool _showPivot;
        private static bool _showSize;
        private static bool _showEntrance;

        static void DrawBaseZ()
        {
            var matrixCellSize = _blockObject.BlocksSpecification.Size;
            var pos = new Vector3(matrixCellSize.x / 2f, 0, matrixCellSize.y / 2f);
            // The outline lies at height 0 and reaches 0.2 past each edge; a 2 by 3 footprint
            // gives a 2.4 by 3.4 outline centred at (1, 0, 1.5).
            var scale = new Vector3(matrixCellSize.x + .4f, 0, matrixCellSize.y + .4f);

            Handles.color = VisualiserSettings.BaseZFill;
            Handles.DrawWireCube(pos, scale);
        }

        static void DrawCustomPivot()
        {
            // A custom pivot's coordinates are used when present; otherwise the pivot is the
            // footprint centre at ground level, and both cases pass through CorrectFromBaseZ with
            // the object's BaseZ.
            var pos = _placeableBlockObject.CustomPivot.HasCustomPivot
                ? _placeableBlockObject.CustomPivot.Coordinates.TimberbornToUnityVector().CorrectFromBaseZ(_blockObject.BaseZ)
                : new Vector3(_blockObject.BlocksSpecification.Size.x /2f, 0, _blockObject.BlocksSpecification.Size.y /2f).CorrectFromBaseZ(_blockObject.BaseZ);

            Handles.color = VisualiserSettings.PivotFill;
            // Three lines of length 2, one per axis, cross at the pivot.
            Handles.DrawLine(new Vector3(pos.x - 1, pos.y, pos.z), new Vector3(pos.x + 1, pos.y, pos.z));
            Handles.DrawLine(new Vector3(pos.x, pos.y - 1, pos.z), new Vector3(pos.x, pos.y + 1, pos.z));
            Handles.DrawLine(new Vector3(pos.x, pos.y, pos.z - 1), new Vector3(pos.x, pos.y, pos.z + 1));
        }

        static void DrawSize()
        {
            // Each dimension grows by 0.1 and the centre moves back 0.05, so the box sticks out
            // 0.05 past every face: a side of 2 becomes 2.1, centred at 1.05 - 0.05 = 1.0,
            // spanning -0.05 to 2.05 before the BaseZ shift.
            var specSize = new Vector3(_blockObject.BlocksSpecification.Size.x + 0.1f, _blockObject.BlocksSpecification.Size.y + 0.1f,
                _blockObject.BlocksSpecification.Size.z + 0.1f);
            var cubeSize = specSize.TimberbornToUnityVector();
            var cubePos = (cubeSize / 2).CorrectFromBaseZ(_blockObject.BaseZ) - new Vector3(0.05f, 0.05f, 0.05f);

            Handles.color = VisualiserSettings.SizeFill;
            Handles.DrawWireCube(cubePos, cubeSize);
        }
    }
}
