namespace LightBuzz.Kinect4Azure.Video
{
    /// <summary> File names used for serializing recordings. </summary>
    public static class FileNames
    {
        /// <summary>
        /// These names carry no leading dot or extension, unlike the FileExtensions constants.
        /// </summary>
        public const string Configuration = "configuration";
        public const string Timestamps = "timestamps";
    }
}
