/*
 * Builds, once at construction, one single-cell mesh for each of the six listed occupation flags
 * and stores it in HighlightMeshes under that flag.
 */
using System.Collections.Generic;

using Timberborn.BlockSystem;

using UnityEngine;

namespace TimberVisualiser.BlockObjectVisualiser.MeshGeneration
{
    internal class OccupationMeshRepository
    {
        public readonly Dictionary<BlockOccupations, Mesh> HighlightMeshes = new ();

        private readonly OccupationMeshBuilder _occupationMeshBuilder = new ();

        public OccupationMeshRepository() => GenerateHighlightMeshes();

        private void GenerateHighlightMeshes()
        {
            // Clearing first lets the method run again without Add throwing on keys that are
            // already present.
            HighlightMeshes.Clear();

            var occupations = new List<BlockOccupations>
            {
                BlockOccupations.Floor,
                BlockOccupations.Bottom,
                BlockOccupations.Top,
                BlockOccupations.Corners,
                BlockOccupations.Path,
                BlockOccupations.Middle
            };

            foreach (var occupation in occupations)
            {
                var properties = new OccupationMeshProperties(Vector3Int.one, occupation);
                HighlightMeshes.Add(occupation, _occupationMeshBuilder.Build(properties));
            }
        }
    }
}
