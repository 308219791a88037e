namespace LightBuzz.Kinect4Azure.Video
{
    /// <summary>
    /// Represents the configuration of a recorded video.
    /// </summary>
    public class VideoConfiguration
    {
        /// <summary>
        /// Gets or sets the video path.
        /// </summary>
        public string Path { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the color resolution.
        /// </summary>
        public Size ColorResolution { get; set; }

        /// <summary>
        /// Gets or sets the depth resolution.
        /// </summary>
        public Size DepthResolution { get; set; }

        /// <summary>
        /// Gets or sets whether to record color frames.
        /// </summary>
        public bool RecordColor { get; set; } = true;

        /// <summary>
        /// Gets or sets whether to record depth frames.
        /// </summary>
        public bool RecordDepth { get; set; } = true;

        /// <summary>
        /// Gets or sets whether to record body frames.
        /// </summary>
        public bool RecordBody { get; set; } = true;

        /// <summary>
        /// Gets or sets whether to record user frames.
        /// </summary>
        public bool RecordUser { get; set; } = true;

        /// <summary>
        /// Gets or sets whether to record IMU frames.
        /// </summary>
        public bool RecordIMU { get; set; } = true;

        /// <summary>
        /// Gets or sets whether to record floor frames.
        /// </summary>
        public bool RecordFloor { get; set; } = true;
    }
}
