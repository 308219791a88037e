namespace LightBuzz.Kinect4Azure;

/// <summary>
/// Defines the frames per second available on the Azure Kinect.
/// </summary>
public enum FramesPerSecond
{
    /// <summary>
    /// 5 frames per second.
    /// </summary>
    FPS_5,

    /// <summary>
    /// 15 frames per second.
    /// </summary>
    FPS_15,

    /// <summary>
    /// 30 frames per second.
    /// </summary>
    FPS_30
}
