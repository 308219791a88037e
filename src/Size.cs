namespace LightBuzz.Kinect4Azure
{
    /// <summary>
    /// Represents the width and height of an image.
    /// </summary>
    public struct Size
    {
        /// <summary>
        /// Initializes a new <see cref="Size"/> with the specified width and height.
        /// </summary>
        public Size(int width, int height)
        {
            Width = width;
            Height = height;
        }

        /// <summary>
        /// The width in pixels.
        /// </summary>
        public int Width { get; }

        /// <summary>
        /// The height in pixels.
        /// </summary>
        public int Height { get; }
    }
}
