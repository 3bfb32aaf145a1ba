/*
 * Turns a block object's per-cell occupation flags into one Unity mesh that outlines the occupied
 * volume. Build stores the properties and then runs InitialiseSubmesh, CalculateSubmeshMask and
 * GenerateMesh in that order, because each step reads the voxel dimensions or the boolean mask
 * that the step before left in fields. OccupationTemplate splits every block cell into a fixed
 * grid of sub-cells. A voxel is filled when the block's flags share a bit with the template flags
 * for that sub-cell. GenerateMesh emits one quad for each voxel face that does not touch another
 * filled voxel, clamps vertices to a height limit, and Helpers packs the result into a Mesh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Timberborn.BlockSystem;
using UnityEngine;

namespace TimberVisualiser.BlockObjectVisualiser.MeshGeneration
{
    /// <summary>
    /// Per-build state lives in fields, so each Build overwrites the previous object's size and
    /// mask, and one instance cannot serve two builds at once.
    /// </summary>
    internal class OccupationMeshBuilder
    {
        private readonly Dictionary<BlockOccupations, Mesh> _blockMeshDictionary = new();
        private readonly Dictionary<Edge, int> _edgeDictionary = new();
        private OccupationMeshProperties _occupationMeshProperties;
        private HashSet<Edge> _edges;
        /// <summary>
        /// Voxel count per axis for the whole object: block size times sub-cells per block along
        /// that axis.
        /// </summary>
        private Vector3Int _voxelSize;
        /// <summary>
        /// Filled flags indexed [x, y, z] and sized exactly by _voxelSize, so any neighbour lookup
        /// must be bounds-checked first.
        /// </summary>
        private bool[,,] _voxelMask;

        /// <summary>
        /// Returns a new Mesh on each call. A size of zero on any axis leaves the loops empty and
        /// yields a mesh with no vertices.
        /// </summary>
        public Mesh Build(OccupationMeshProperties occupationMeshProperties)
        {
            _occupationMeshProperties = occupationMeshProperties;
            
            InitialiseSubmesh(_occupationMeshProperties.Size);
            CalculateSubmeshMask(_occupationMeshProperties.Occupations);
            return GenerateMesh(_occupationMeshProperties.MaxHeight);
        }

        /// <summary>
        /// Example with hypothetical counts: a block size of (2, 1, 1), 3 sub-cells per block on XZ
        /// and 2 on Y gives a 6 × 2 × 3 grid.
        /// </summary>
        private void InitialiseSubmesh(Vector3Int size)
        {
            // Number of voxels along the X, Y and Z axes
            _voxelSize = new Vector3Int(
                size.x * OccupationTemplate.Count.XZ,
                size.y * OccupationTemplate.Count.Y,
                size.z * OccupationTemplate.Count.XZ);
            
            _voxelMask = new bool[_voxelSize.x, _voxelSize.y, _voxelSize.z];
        }

        /// <summary>
        /// A block coordinate that is missing from the dictionary leaves TryGetValue's out value at
        /// its default of zero, so its voxels stay empty instead of throwing.
        /// </summary>
        private void CalculateSubmeshMask(Dictionary<Vector3Int, BlockOccupations> occupations)
        {
            for (var y = 0; y < _voxelSize.y; ++y)
            {
                for (var x = 0; x < _voxelSize.x; ++x)
                {
                    for (var z = 0; z < _voxelSize.z; ++z)
                    {
                        // The remainder gives the sub-cell and the quotient gives the block; with
                        // 3 sub-cells per block, voxel x = 7 is sub-cell 1 of block 2.
                        var minorCoordinate = Helpers.VoxelCoordinateToMinorCoordinate(new Vector3Int(x, y, z));
                        var majorCoordinate = Helpers.VoxelCoordinateToMajorCoordinate(new Vector3Int(x, y, z));
                        
                        var blockOccupations = OccupationTemplate.GetVoxelOccupation(minorCoordinate);
                        occupations.TryGetValue(majorCoordinate, out var blockObjectOccupation);
                        
                        // Any shared flag fills the voxel, so a block carrying several occupation
                        // flags fills the union of their sub-cells.
                        _voxelMask[x, y, z] = (blockObjectOccupation & blockOccupations) != 0;
                    }
                }
            }
        }
        
        /// <summary>
        /// Walks the mask in the same y, x, z order and appends faces in that order; each face's
        /// triangles refer only to the four vertices it appended.
        /// </summary>
        private Mesh GenerateMesh(float maxHeight)
        {
            _edgeDictionary.Clear();
            var vertices = new List<Vector3>();
            var triangles = new List<int> { };

            for (var y = 0; y < _voxelSize.y; ++y)
            {
                for (var x = 0; x < _voxelSize.x; ++x)
                {
                    for (var z = 0; z < _voxelSize.z; ++z)
                    {
                        try
                        {
                            if (!_voxelMask[x, y, z])
                                continue;

                            var minorCoordinate = Helpers.VoxelCoordinateToMinorCoordinate(new Vector3Int(x, y, z));
                            var majorCoordinate = Helpers.VoxelCoordinateToMajorCoordinate(new Vector3Int(x, y, z));

                            // Centre of the sub-cell is the midpoint of its two cut-offs on each
                            // axis, offset by the block coordinate. CutOffs needs one more entry
                            // than sub-cells per axis because minor + 1 is read. Cut-offs 0 and
                            // 0.5 on x in block 2 give a centre x of 2.25.
                            var position = new Vector3(
                                    (OccupationTemplate.CutOffs.XZ[minorCoordinate.x + 1] +
                                     OccupationTemplate.CutOffs.XZ[minorCoordinate.x]) / 2,
                                    (OccupationTemplate.CutOffs.Y[minorCoordinate.y + 1] +
                                     OccupationTemplate.CutOffs.Y[minorCoordinate.y]) / 2,
                                    (OccupationTemplate.CutOffs.XZ[minorCoordinate.z + 1] +
                                     OccupationTemplate.CutOffs.XZ[minorCoordinate.z]) / 2) +
                                majorCoordinate;

                            // Extent is the gap between neighbouring cut-offs, so sub-cells inside
                            // one block may differ in size.
                            var size = new Vector3(
                                OccupationTemplate.CutOffs.XZ[minorCoordinate.x + 1] -
                                OccupationTemplate.CutOffs.XZ[minorCoordinate.x],
                                OccupationTemplate.CutOffs.Y[minorCoordinate.y + 1] -
                                OccupationTemplate.CutOffs.Y[minorCoordinate.y],
                                OccupationTemplate.CutOffs.XZ[minorCoordinate.z + 1] -
                                OccupationTemplate.CutOffs.XZ[minorCoordinate.z]);


                            var faceDirections = new[]
                            {
                                Vector3Int.right,
                                Vector3Int.left,
                                Vector3Int.up,
                                Vector3Int.down,
                                Vector3Int.forward,
                                Vector3Int.back
                            };

                            foreach (var direction in faceDirections)
                            {
                                if (FaceIsVisible(new Vector3Int(x, y, z), direction))
                                {
                                    AddFaceIfBelowMaxHeight(vertices, triangles, position, size,
                                        direction, maxHeight);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // An exception skips only the rest of this voxel: faces it already
                            // added stay, the coordinates and mask dimensions are logged, and the
                            // loop moves on.
                            Debug.LogWarning($"Trying to access out-of-bounds voxel at ({x}, {y}, {z}): {e.Message}");
                            Debug.LogWarning($"Array size: {_voxelMask.GetLength(0)}, {_voxelMask.GetLength(1)}, {_voxelMask.GetLength(2)}");
                        }
                    }
                }
            }
            return Helpers.CreateMesh(vertices, triangles);
        }

        /// <summary>
        /// The bounds checks come first and short-circuit, which keeps the mask lookup in range. A
        /// voxel on the grid edge therefore always shows its outer face, and a face shared by two
        /// filled voxels is culled.
        /// </summary>
        private bool FaceIsVisible(Vector3Int position, Vector3Int direction)
        {
            var neighborPosition = position + direction;
            return neighborPosition.x < 0 || neighborPosition.x >= _voxelSize.x ||
                   neighborPosition.y < 0 || neighborPosition.y >= _voxelSize.y ||
                   neighborPosition.z < 0 || neighborPosition.z >= _voxelSize.z ||
                   !_voxelMask[neighborPosition.x, neighborPosition.y, neighborPosition.z];
        }

        /// <summary>
        /// Corners are listed clockwise as seen from outside the box, so Unity treats the face as
        /// front-facing and RecalculateNormals points outward. baseIndex is read before anything is
        /// appended, so indices 0 to 3 refer to this face's own vertices.
        /// </summary>
        private void AddFaceIfBelowMaxHeight(List<Vector3> vertices, List<int> triangles, Vector3 position, Vector3 size, Vector3Int direction, float maxHeight)
        {
            var faceVertices = new List<Vector3>();
            var halfSize = size / 2;
            var baseIndex = vertices.Count;

            // Define vertices for the face
            if (direction == Vector3Int.right)
            {
                faceVertices.Add(position + new Vector3(halfSize.x, -halfSize.y, -halfSize.z));
                faceVertices.Add(position + new Vector3(halfSize.x, halfSize.y, -halfSize.z));
                faceVertices.Add(position + new Vector3(halfSize.x, halfSize.y, halfSize.z));
                faceVertices.Add(position + new Vector3(halfSize.x, -halfSize.y, halfSize.z));
            }
            else if (direction == Vector3Int.left)
            {
                faceVertices.Add(position + new Vector3(-halfSize.x, -halfSize.y, halfSize.z));
                faceVertices.Add(position + new Vector3(-halfSize.x, halfSize.y, halfSize.z));
                faceVertices.Add(position + new Vector3(-halfSize.x, halfSize.y, -halfSize.z));
                faceVertices.Add(position + new Vector3(-halfSize.x, -halfSize.y, -halfSize.z));
            }
            else if (direction == Vector3Int.up)
            {
                faceVertices.Add(position + new Vector3(-halfSize.x, halfSize.y, -halfSize.z));
                faceVertices.Add(position + new Vector3(-halfSize.x, halfSize.y, halfSize.z));
                faceVertices.Add(position + new Vector3(halfSize.x, halfSize.y, halfSize.z));
                faceVertices.Add(position + new Vector3(halfSize.x, halfSize.y, -halfSize.z));
            }
            else if (direction == Vector3Int.down)
            {
                faceVertices.Add(position + new Vector3(-halfSize.x, -halfSize.y, halfSize.z));
                faceVertices.Add(position + new Vector3(-halfSize.x, -halfSize.y, -halfSize.z));
                faceVertices.Add(position + new Vector3(halfSize.x, -halfSize.y, -halfSize.z));
                faceVertices.Add(position + new Vector3(halfSize.x, -halfSize.y, halfSize.z));
            }
            else if (direction == Vector3Int.forward)
            {
                faceVertices.Add(position + new Vector3(-halfSize.x, -halfSize.y, halfSize.z));
                faceVertices.Add(position + new Vector3(halfSize.x, -halfSize.y, halfSize.z));
                faceVertices.Add(position + new Vector3(halfSize.x, halfSize.y, halfSize.z));
                faceVertices.Add(position + new Vector3(-halfSize.x, halfSize.y, halfSize.z));
            }
            else if (direction == Vector3Int.back)
            {
                faceVertices.Add(position + new Vector3(halfSize.x, -halfSize.y, -halfSize.z));
                faceVertices.Add(position + new Vector3(-halfSize.x, -halfSize.y, -halfSize.z));
                faceVertices.Add(position + new Vector3(-halfSize.x, halfSize.y, -halfSize.z));
                faceVertices.Add(position + new Vector3(halfSize.x, halfSize.y, -halfSize.z));
            }

            // A face wholly at or below the limit is added unchanged as triangles 0-1-2 and 0-2-3,
            // which split the quad along its 0-2 diagonal.
            if (faceVertices.All(v => v.y <= maxHeight))
            {
                vertices.AddRange(faceVertices);
                triangles.Add(baseIndex + 0);
                triangles.Add(baseIndex + 1);
                triangles.Add(baseIndex + 2);
                triangles.Add(baseIndex + 0);
                triangles.Add(baseIndex + 2);
                triangles.Add(baseIndex + 3);
            }
            else if (faceVertices.Any(v => v.y >= maxHeight))
            {
                // This branch runs whenever some corner lies above the limit, so the face is still
                // added, with those corners lowered to maxHeight. With maxHeight 1.5, a side face
                // spanning y 1.0 to 2.0 is cut to 1.0 to 1.5, and a top face at y 2.0 collapses
                // onto y 1.5.
                for (var i = 0; i < faceVertices.Count; ++i)
                {
                    faceVertices[i] = Helpers.ClampToMaxHeight(faceVertices[i], maxHeight);
                }
                vertices.AddRange(faceVertices);
                triangles.Add(baseIndex + 0);
                triangles.Add(baseIndex + 1);
                triangles.Add(baseIndex + 2);
                triangles.Add(baseIndex + 0);
                triangles.Add(baseIndex + 2);
                triangles.Add(baseIndex + 3);
            }
        }

        
        private static class Helpers
        {
            /// <summary>
            /// Inputs are non-negative loop indices, so % yields values from 0 to Count - 1.
            /// </summary>
            public static Vector3Int VoxelCoordinateToMinorCoordinate(Vector3Int voxelCoord)
            {
                return new Vector3Int(
                    voxelCoord.x % OccupationTemplate.Count.XZ,
                    voxelCoord.y % OccupationTemplate.Count.Y,
                    voxelCoord.z % OccupationTemplate.Count.XZ);
            }
            
            /// <summary>
            /// Integer division pairs with the remainder above, so the two results describe the
            /// same voxel.
            /// </summary>
            public static Vector3Int VoxelCoordinateToMajorCoordinate(Vector3Int voxelCoord)
            {
                return new Vector3Int(
                    voxelCoord.x / OccupationTemplate.Count.XZ,
                    voxelCoord.y / OccupationTemplate.Count.Y,
                    voxelCoord.z / OccupationTemplate.Count.XZ);
            }
            
            /// <summary>
            /// Vertices are assigned before triangles in the initializer, which matters because
            /// Unity checks triangle indices against the current vertex array. Faces share no
            /// vertices, so the recalculated normals are flat per face.
            /// </summary>
            public static Mesh CreateMesh(List<Vector3> vertices, List<int> triangles)
            {
                var mesh = new Mesh
                {
                    vertices = vertices.ToArray(),
                    triangles = triangles.ToArray()
                };
                
                mesh.RecalculateNormals();
                mesh.RecalculateBounds();
                mesh.Optimize();
                
                return mesh;
            }
            
            /// <summary>
            /// Only y is limited; x and z are kept, so clamped corners keep their footprint.
            /// </summary>
            public static Vector3 ClampToMaxHeight(Vector3 vector, float maxHeight)
            {
                return new Vector3(vector.x, Math.Min(vector.y, maxHeight), vector.z);
            }
            
            public static Vector3[] GetVertices(Vector3 position, Vector3 size)
            {
                return new Vector3[]
                {
                    position + new Vector3(-size.x / 2, -size.y / 2, -size.z / 2),
                    position + new Vector3(size.x / 2, -size.y / 2, -size.z / 2),
                    position + new Vector3(size.x / 2, size.y / 2, -size.z / 2),
                    position + new Vector3(-size.x / 2, size.y / 2, -size.z / 2),
                    position + new Vector3(-size.x / 2, -size.y / 2, size.z / 2),
                    position + new Vector3(size.x / 2, -size.y / 2, size.z / 2),
                    position + new Vector3(size.x / 2, size.y / 2, size.z / 2),
                    position + new Vector3(-size.x / 2, size.y / 2, size.z / 2)
                };
            }
        }
    }
}
