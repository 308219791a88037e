namespace LightBuzz.Kinect4Azure
{
    /// <summary>
    /// Represents a 4D vector, such as an orientation quaternion.
    /// </summary>
    public class Vector4D
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Vector4D"/> class at zero.
        /// </summary>
        public Vector4D() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Vector4D"/> class with the specified coordinates.
        /// </summary>
        public Vector4D(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        /// <summary>
        /// The X coordinate.
        /// </summary>
        public float X { get; set; }

        /// <summary>
        /// The Y coordinate.
        /// </summary>
        public float Y { get; set; }

        /// <summary>
        /// The Z coordinate.
        /// </summary>
        public float Z { get; set; }

        /// <summary>
        /// The W coordinate.
        /// </summary>
        public float W { get; set; }
    }
}
