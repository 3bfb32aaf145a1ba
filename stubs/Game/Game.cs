// Stand-in for the game's types that src/ names (block objects, transputs, directions and the game's
// block object inspector): not the real game. The specifications are plain data that the host fills
// from a prefab file.
using System;
using UnityEngine;

namespace Timberborn.BlockSystem
{
    [Flags]
    public enum BlockOccupations { None = 0, Floor = 1, Bottom = 2, Top = 4, Corners = 8, Path = 16, Middle = 32 }

    public struct BlockSpecification
    {
        public BlockOccupations Occupation;
    }

    public struct BlocksSpecification
    {
        /// <summary>In the game's axes: x wide, y deep, z high.</summary>
        public Vector3Int Size;
        public BlockSpecification[] BlockSpecifications;
    }

    public struct Entrance
    {
        public bool HasEntrance;
        public Vector3Int Coordinates;
    }

    public struct CustomPivot
    {
        public bool HasCustomPivot;
        public Vector3 Coordinates;
    }

    public class BlockObject : Component
    {
        public BlocksSpecification BlocksSpecification;
        public Entrance Entrance;
        public int BaseZ;
    }

    public class PlaceableBlockObject : Component
    {
        public CustomPivot CustomPivot;
    }
}

namespace Timberborn.BlockSystem.Editor
{
    [UnityEditor.CustomEditor(typeof(BlockObject))]
    internal class BlockObjectInspector : UnityEditor.Editor
    {
        private Vector3Int? _lastHoverCoords;

        private void OnSceneGUI() => Debug.Log($"BlockObjectInspector.OnSceneGUI ran, hover {_lastHoverCoords}");
    }
}

namespace Timberborn.Coordinates
{
    public enum Direction3D { Down, Left, Up, Right, Bottom, Top }

    [Flags]
    public enum Directions3D { None = 0, Down = 1, Left = 2, Up = 4, Right = 8, Bottom = 16, Top = 32 }
}

namespace Timberborn.MechanicalSystem
{
    public struct TransputSpecification
    {
        public Vector3Int Offset;
        public Coordinates.Direction3D Direction3D;
        public bool ReverseRotation;
    }

    public class TransputSpecificationsProvider : Component
    {
        public TransputSpecification[] TransputSpecifications;
    }
}
