namespace LightBuzz.Kinect4Azure;

/// <summary>
/// Defines the color resolutions available on the Azure Kinect.
/// </summary>
public enum ColorResolution
{
    /// <summary>
    /// Color camera will be turned off with this setting.
    /// </summary>
    ColorResolution_OFF,

    /// <summary>
    /// 1280 * 720  16:9
    /// </summary>
    ColorResolution_720P,

    /// <summary>
    /// 1920 * 1080 16:9
    /// </summary>
    ColorResolution_1080P,

    /// <summary>
    /// 2560 * 1440 16:9
    /// </summary>
    ColorResolution_1440P,

    /// <summary>
    /// 2048 * 1536 4:3
    /// </summary>
    ColorResolution_1536P,

    /// <summary>
    /// 3840 * 2160 16:9
    /// </summary>
    ColorResolution_2160P,

    /// <summary>
    /// 4096 * 3072 4:3
    /// </summary>
    ColorResolution_3072P
}
