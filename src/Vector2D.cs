namespace LightBuzz.Kinect4Azure
{
    /// <summary>
    /// Represents a 2D point, such as a pixel position.
    /// </summary>
    public class Vector2D
    {
        /// <summary>
        /// The horizontal coordinate.
        /// </summary>
        public float X { get; set; }

        /// <summary>
        /// The vertical coordinate.
        /// </summary>
        public float Y { get; set; }
    }
}
