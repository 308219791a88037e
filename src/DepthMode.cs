namespace LightBuzz.Kinect4Azure;

/// <summary>
/// Defines the depth modes available on the Azure Kinect.
/// </summary>
public enum DepthMode
{
    /// <summary>
    /// Depth camera will be turned off with this setting.
    /// </summary>
    Off = 0,

    /// <summary>
    /// Depth/IR format: "NFOV Binned" 320x288
    /// </summary>
    NFOV_2X2Binned = 1,

    /// <summary>
    /// Depth/IR format: "NFOV Unbinned" 640x576
    /// Depth/IR format: 16-bit unsigned integer, Millimeters
    /// </summary>
    NFOV_Unbinned = 2,

    /// <summary>
    /// Depth/IR format: "WFOV 2x2 Binned" 512x512
    /// Depth/IR format: 16-bit unsigned integer, Millimeters
    /// </summary>
    WFOV_2X2Binned = 3,

    /// <summary>
    /// Depth/IR format: 1024x1024
    /// </summary>
    WFOV_Unbinned = 4,

    /// <summary>
    /// Passive IR Only, per pixel format: IR 16 bit
    /// </summary>
    PassiveIR = 5,
}
