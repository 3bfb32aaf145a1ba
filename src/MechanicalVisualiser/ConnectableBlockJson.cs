/*
 * Plain shapes that Newtonsoft.Json fills when the panel serializes a cluster element's
 * connectable blocks and reads them back.
 */
namespace TimberVisualiser.MechanicalVisualiser
{
    struct ConnectableBlockJson
    {
        public Coordinates Coordinates { get; set; }
        /// <summary>
        /// Bit mask tested against Directions3D flag values to choose which sides get a marker.
        /// </summary>
        public int ConnectableDirections { get; set; }
    }

    public struct Coordinates
    {
        public int x { get; set; }
        public int y { get; set; }
        public int z { get; set; }
        public double magnitude { get; set; }
        public int sqrMagnitude { get; set; }
    }

}
