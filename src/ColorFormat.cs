namespace LightBuzz.Kinect4Azure;

/// <summary>
/// Defines the color formats available on the Azure Kinect.
/// </summary>
public enum ColorFormat
{
    /// <summary>
    /// Motion Jpeg format.
    /// </summary>
    MJPG,

    /// <summary>
    /// NV12 format.
    /// </summary>
    NV12,

    /// <summary>
    /// YUY2 format.
    /// </summary>
    YUY2,

    /// <summary>
    /// BGRA 32bit format.
    /// </summary>
    BGRA32,

    /// <summary>
    /// DEPTH16 corresponds to the raw depth16 format produced by the depth camera in millimeters.
    /// </summary>
    DEPTH16,

    /// <summary>
    /// IR16 images are infrared images in units of active IR brightness represented in unsigned 16-bit little endian format.
    /// </summary>
    IR16,

    /// <summary>
    /// CUSTOM8 images indicate that the content does not conform to the frame buffer format specifications.
    /// </summary>
    CUSTOM8,

    /// <summary>
    /// CUSTOM16 images indicate that the content does not conform to the frame buffer format specifications.
    /// </summary>
    CUSTOM16,

    /// <summary>
    /// CUSTOM images indicate that the content does not conform to the frame buffer format specifications.
    /// </summary>
    CUSTOM,
}
