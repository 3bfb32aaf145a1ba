// Stand-in for the game's assembly Timberborn.Clusters: not the real game.
using Timberborn.Coordinates;
using UnityEngine;

namespace Timberborn.Clusters
{
    public struct ConnectableBlock
    {
        public Vector3Int Coordinates;
        public Directions3D ConnectableDirections;
    }

    public class ClusterElementSpecification : Component
    {
        public ConnectableBlock[] ConnectableBlocks { get; set; }
    }
}
