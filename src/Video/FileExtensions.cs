namespace LightBuzz.Kinect4Azure.Video
{
    /// <summary> File extensions used for serializing recordings. </summary>
    public static class FileExtensions
    {
        /// <summary> The color data extension. </summary>
        public const string Color = ".color";
        /// <summary> The depth data extension. </summary>
        public const string Depth = ".depth";
        /// <summary> The user data extension. </summary>
        public const string User = ".user";
        /// <summary> The body data extension. </summary>
        public const string Body = ".body";
        /// <summary> The floor data extension. </summary>
        public const string Floor = ".floor";
        /// <summary> The IMU data extension. </summary>
        public const string IMU = ".imu";
        /// <summary> The configuration extension. </summary>
        public const string Configuration = ".configuration";
        /// <summary> The timestamps extension. </summary>
        public const string Timestamps = ".timestamps";
        /// <summary> The JPG image extension. </summary>
        public const string JPG = ".jpg";
        /// <summary> The PNG image extension. </summary>
        public const string PNG = ".png";
        /// <summary> The binary file extension. </summary>
        public const string BIN = ".bin";
        /// <summary> The JSON file extension. </summary>
        public const string JSON = ".json";
        /// <summary> The metadata file extension. </summary>
        public const string META = ".meta";
        /// <summary> The multimedia archive extension. </summary>
        public const string LBZ = ".lbz";
    }
}
