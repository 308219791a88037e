// Stand-in for the camera SDK (Microsoft.Azure.Kinect.Sensor): the enumerations the library uses.
namespace Microsoft.Azure.Kinect.Sensor
{
    /// <summary>
    /// Camera frame rates.
    /// </summary>
    public enum FPS
    {
        /// <summary>5 frames per second.</summary>
        FPS5,
        /// <summary>15 frames per second.</summary>
        FPS15,
        /// <summary>30 frames per second.</summary>
        FPS30
    }

    /// <summary>
    /// Image formats.
    /// </summary>
    public enum ImageFormat
    {
        /// <summary>Motion JPEG.</summary>
        ColorMJPG,
        /// <summary>NV12.</summary>
        ColorNV12,
        /// <summary>YUY2.</summary>
        ColorYUY2,
        /// <summary>Four bytes a pixel: blue, green, red, alpha.</summary>
        ColorBGRA32,
        /// <summary>16-bit depth in millimetres.</summary>
        Depth16,
        /// <summary>16-bit infrared.</summary>
        IR16,
        /// <summary>8-bit custom data.</summary>
        Custom8,
        /// <summary>16-bit custom data.</summary>
        Custom16,
        /// <summary>Custom data.</summary>
        Custom
    }

    /// <summary>
    /// Color camera resolutions.
    /// </summary>
    public enum ColorResolution
    {
        /// <summary>Color camera off.</summary>
        Off,
        /// <summary>1280x720.</summary>
        R720p,
        /// <summary>1920x1080.</summary>
        R1080p,
        /// <summary>2560x1440.</summary>
        R1440p,
        /// <summary>2048x1536.</summary>
        R1536p,
        /// <summary>3840x2160.</summary>
        R2160p,
        /// <summary>4096x3072.</summary>
        R3072p
    }

    /// <summary>
    /// Depth camera modes.
    /// </summary>
    public enum DepthMode
    {
        /// <summary>Depth camera off.</summary>
        Off,
        /// <summary>Narrow field of view, 320x288.</summary>
        NFOV_2x2Binned,
        /// <summary>Narrow field of view, 640x576.</summary>
        NFOV_Unbinned,
        /// <summary>Wide field of view, 512x512.</summary>
        WFOV_2x2Binned,
        /// <summary>Wide field of view, 1024x1024.</summary>
        WFOV_Unbinned,
        /// <summary>Passive infrared, 1024x1024.</summary>
        PassiveIR
    }

    /// <summary>
    /// Roles of a device in a wired sync chain.
    /// </summary>
    public enum WiredSyncMode
    {
        /// <summary>Not synchronized.</summary>
        Standalone,
        /// <summary>Sends the sync signal.</summary>
        Master,
        /// <summary>Receives the sync signal.</summary>
        Subordinate
    }

    /// <summary>
    /// Firmware signatures.
    /// </summary>
    public enum FirmwareSignature
    {
        /// <summary>Signed by the camera's maker.</summary>
        Msft,
        /// <summary>Signed for tests.</summary>
        Test,
        /// <summary>Not signed.</summary>
        Unsigned
    }

    /// <summary>
    /// The sensors of a device.
    /// </summary>
    public enum CalibrationDeviceType
    {
        /// <summary>The depth camera.</summary>
        Depth,
        /// <summary>The color camera.</summary>
        Color,
        /// <summary>The gyroscope.</summary>
        Gyro,
        /// <summary>The accelerometer.</summary>
        Accel,
        /// <summary>The number of sensors.</summary>
        Num
    }
}
