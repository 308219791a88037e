namespace LightBuzz.Kinect4Azure.Video
{
    /// <summary>
    /// Contains functionality for reading/writing Kinect video files.
    /// </summary>
    internal class NamespaceDoc
    {
    }
}
