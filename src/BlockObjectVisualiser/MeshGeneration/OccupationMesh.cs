/*
 * Turns a block object's per-cell occupation flags into input for mesh building and draws the
 * resulting mesh as a gizmo. OccupationMesh.Regenerate packs the object's size, its cell-to-flag
 * map and the current slicer height into OccupationMeshProperties, passes them to
 * OccupationMeshBuilder, and keeps the returned Mesh for DrawOccupation. OccupationTemplate
 * divides a unit cell into bands along each axis and names the occupation flag each band belongs
 * to. Edge is a line segment that compares equal whichever end it was built from.
 */
using System.Collections.Generic;

using Timberborn.BlockSystem;

using TimberVisualiser.Extensions;
using TimberVisualiser.Settings;
using TimberVisualiser.Utility;

using UnityEngine;

namespace TimberVisualiser.BlockObjectVisualiser.MeshGeneration
{
    internal class OccupationMesh
    {
        public Mesh Mesh { get; private set; }
        public Edge[] Edges { get; private set; }

        private OccupationMeshProperties _properties;

        private readonly OccupationMeshBuilder _occupationMeshBuilder = new ();
        private readonly OccupationMeshRepository _occupationMeshRepository = new ();

        public void Regenerate(BlockObject blockObject)
        {
            // The panel's slicer height is passed as MaxHeight, so the builder receives the
            // current height on every rebuild.
            _properties = new OccupationMeshProperties(blockObject, BlockObjectPanel.HandleHeight);
            Mesh = _occupationMeshBuilder.Build(_properties);
        }

        public void DrawOccupation()
        {
            DrawMesh();
        }

        private void DrawMesh()
        {
            // Drawing is skipped when there is no mesh or only a destroyed one, or when the mesh
            // has no vertices or no triangles.
            if (!(Mesh && Mesh.vertexCount != 0) || Mesh.triangles.Length == 0) return;

            Gizmos.color = VisualiserSettings.OccupationFill;
            Gizmos.DrawMesh(Mesh);
        }

        private void DrawEdges()
        {
            // Nothing assigns Edges, so it is null here.
            Gizmos.color = VisualiserSettings.OccupationFill.Opaque();

            foreach (var edge in Edges) Gizmos.DrawLine(edge.Start, edge.End);
        }
    }

    internal class OccupationMeshProperties
    {
        public Vector3Int Size { get; private set; }
        public Dictionary<Vector3Int, BlockOccupations> Occupations { get; private set; }

        /// <summary>
        /// This is the height limit for the builder: the per-object constructor takes it from the
        /// slicer, and the single-cell constructor uses the full height.
        /// </summary>
        public float MaxHeight;

        public OccupationMeshProperties(BlockObject blockObject, float maxHeight)
        {
            Size = blockObject.BlocksSpecification.Size.TimberbornToUnityVector();
            MaxHeight = maxHeight;

            Occupations = new Dictionary<Vector3Int, BlockOccupations>();

            // Cells are walked with y outermost and z innermost, which must match the order of
            // BlockSpecifications; for a Unity size of (2, 1, 3), cells (0,0,0), (0,0,1), (0,0,2)
            // and (1,0,0) take indices 0, 1, 2 and 3, and a list shorter than the cell count makes
            // the indexing throw.
            var index = 0;

            for (var y = 0; y < Size.y; y++)
            for (var x = 0; x < Size.x; x++)
            for (var z = 0; z < Size.z; z++)
            {
                Occupations.Add(new Vector3Int(x, y, z), blockObject.BlocksSpecification.BlockSpecifications[index].Occupation);
                index++;
            }
        }

        public OccupationMeshProperties(Vector3Int size, BlockOccupations occupation)
        {
            // Describes one cell at the origin holding a single flag, with MaxHeight equal to the
            // full height so nothing is sliced off.
            Size = size;
            MaxHeight = Size.y;

            Occupations = new Dictionary<Vector3Int, BlockOccupations> { { new Vector3Int(0, 0, 0), occupation } };
        }
    }

    internal static class OccupationTemplate
    {
        public static class CutOffs
        {
            /// <summary>
            /// Band boundaries inside one unit cell: x and z split into 0-0.2, 0.2-0.8 and 0.8-1,
            /// and y splits into five bands from 0 to 1.
            /// </summary>
            public static readonly float[] XZ = { 0f, 0.2f, 0.8f, 1f };
            public static readonly float[] Y = { 0f, 0.05f, 0.1f, 0.4f, 0.7f, 1f };
        }

        public static class Count
        {
            /// <summary>
            /// Each count is one less than its number of boundaries: 3 bands across x and z, and 5
            /// up y.
            /// </summary>
            public static readonly int XZ = CutOffs.XZ.Length - 1;
            public static readonly int Y = CutOffs.Y.Length - 1;
        }

        /// <summary>
        /// Corner columns take priority over height, so any voxel whose x and z are both outer
        /// bands (0 or 2) is Corners at every y, such as (2, 4, 0); an inner column such as (1, 3,
        /// 0) takes its flag from y, here Middle. Out-of-range indices are logged and give None.
        /// </summary>
        public static BlockOccupations GetVoxelOccupation(Vector3Int position)
        {
            if (!ValidateVoxelCoordinate(position))
            {
                Debug.LogError($"Invalid voxel coordinates for occupation: {position}");
                return BlockOccupations.None;
            }

            // Corners
            if ((position.x == 0 || position.x == Count.XZ - 1)
                && (position.z == 0 || position.z == Count.XZ - 1))
                return BlockOccupations.Corners;    // 8

            // Regular sides
            switch (position.y)
            {
                // Floor
                case 0:
                    return BlockOccupations.Floor;  // 1

                // Path
                case 1:
                    return BlockOccupations.Path;   // 16

                // Bottom
                case 2:
                    return BlockOccupations.Bottom; // 2

                // Middle
                case 3:
                    return BlockOccupations.Middle; // 32

                // Top
                case 4:
                    return BlockOccupations.Top;    // 4

                default:
                    Debug.LogError($"Invalid voxel Y coordinates for occupation: {position}");
                    return BlockOccupations.None;
            }
        }

        /// <summary>
        /// x and z are checked against the 3 bands and y against the 5 bands.
        /// </summary>
        private static bool ValidateVoxelCoordinate(Vector3Int position)
            => position.x < Count.XZ
               && position.z < Count.XZ
               && position.y < Count.Y;
    }

    /// <summary>
    /// Endpoints are stored in x, then y, then z order, so Edge((1,0,0), (0,0,0)) and Edge((0,0,0),
    /// (1,0,0)) both hold Start (0,0,0) and are equal.
    /// </summary>
    internal readonly struct Edge : System.IEquatable<Edge>
    {
        public Vector3 Start { get; }
        public Vector3 End { get; }

        public Edge(Vector3 start, Vector3 end)
        {
            if (IsOrdered(start, end))
            {
                Start = start;
                End = end;
                return;
            }

            Start = end;
            End = start;
        }

        private static bool IsOrdered(Vector3 start, Vector3 end) => start.x < end.x
                                                                    || (start.x == end.x && start.y < end.y)
                                                                    || (start.x == end.x && start.y == end.y && start.z < end.z);

        /// <summary>
        /// XOR of the two endpoint hashes gives the same result whichever endpoint is which.
        /// </summary>
        public override int GetHashCode() => Start.GetHashCode() ^ End.GetHashCode();
        public bool Equals(Edge other) => Start.Equals(other.Start) && End.Equals(other.End);
    }
}
