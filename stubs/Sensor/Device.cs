// Stand-in for the camera SDK's Device (Microsoft.Azure.Kinect.Sensor): opens a connected
// StandInDevice and delivers its images, IMU sample and calibration.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Threading;

namespace Microsoft.Azure.Kinect.Sensor
{
    /// <summary>
    /// An open camera.
    /// </summary>
    public class Device : IDisposable
    {
        private readonly StandInDevice _device;
        private DateTime _lastCapture;

        private Device(StandInDevice device)
        {
            _device = device;
            _device.IsOpen = true;
        }

        /// <summary>
        /// Gets the number of connected devices.
        /// </summary>
        public static int GetInstalledCount()
        {
            return StandInDevice.Connected.Count;
        }

        /// <summary>
        /// Opens the device at the specified index.
        /// </summary>
        public static Device Open(int index = 0)
        {
            return new Device(StandInDevice.Connected[index]);
        }

        /// <summary>
        /// Gets the serial number.
        /// </summary>
        public string SerialNum => _device.SerialNum;

        /// <summary>
        /// Gets the hardware version.
        /// </summary>
        public HardwareVersion Version => new HardwareVersion { FirmwareSignature = _device.FirmwareSignature };

        /// <summary>
        /// Gets whether a cable is in the sync-in jack.
        /// </summary>
        public bool SyncInJackConnected => _device.SyncInJackConnected;

        /// <summary>
        /// Gets whether a cable is in the sync-out jack.
        /// </summary>
        public bool SyncOutJackConnected => _device.SyncOutJackConnected;

        /// <summary>
        /// Starts the cameras with the specified configuration.
        /// </summary>
        public void StartCameras(DeviceConfiguration configuration)
        {
            _device.Configuration = configuration;
        }

        /// <summary>
        /// Starts the IMU.
        /// </summary>
        public void StartImu()
        {
        }

        /// <summary>
        /// Gets the calibration of the configured depth mode and color resolution: pinhole
        /// cameras of their nominal fields of view, the sensors aligned with each other.
        /// </summary>
        public Calibration GetCalibration()
        {
            (int width, int height, float horizontal, float vertical) depth = DepthSize(_device.Configuration.DepthMode);
            (int width, int height, float horizontal, float vertical) color = ColorSize(_device.Configuration.ColorResolution);
            Extrinsics identity = new Extrinsics { Rotation = new float[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 }, Translation = new float[3] };

            return new Calibration
            {
                DepthCameraCalibration = Camera(depth),
                ColorCameraCalibration = Camera(color),
                DeviceExtrinsics = Enumerable.Repeat(identity, (int)CalibrationDeviceType.Num * (int)CalibrationDeviceType.Num).ToArray()
            };
        }

        /// <summary>
        /// Gets the latest IMU sample.
        /// </summary>
        public ImuSample GetImuSample()
        {
            return _device.ImuSample;
        }

        /// <summary>
        /// Gets the next capture, at the configured frame rate.
        /// </summary>
        public Capture GetCapture()
        {
            DeviceConfiguration configuration = _device.Configuration;
            TimeSpan wait = _lastCapture.AddSeconds(1.0 / Rate(configuration.CameraFPS)) - DateTime.UtcNow;
            if (wait > TimeSpan.Zero)
            {
                Thread.Sleep(wait);
            }
            _lastCapture = DateTime.UtcNow;

            (int width, int height, float horizontal, float vertical) depth = DepthSize(configuration.DepthMode);
            (int width, int height, float horizontal, float vertical) color = ColorSize(configuration.ColorResolution);
            int colorStride = configuration.ColorFormat == ImageFormat.ColorBGRA32 ? color.width * 4 : 0;

            return new Capture
            {
                Color = _device.Color == null ? null : new Image(configuration.ColorFormat, color.width, color.height, colorStride, (byte[])_device.Color.Clone()),
                Depth = _device.Depth == null ? null : new Image(ImageFormat.Depth16, depth.width, depth.height, depth.width * 2, MemoryMarshal.AsBytes(_device.Depth.AsSpan()).ToArray()),
                Bodies = new List<(uint Id, BodyTracking.Joint[] Joints)>(_device.Bodies),
                BodyIndexMap = _device.BodyIndexMap
            };
        }

        /// <summary>
        /// Stops the cameras.
        /// </summary>
        public void StopCameras()
        {
        }

        /// <summary>
        /// Stops the IMU.
        /// </summary>
        public void StopImu()
        {
        }

        /// <summary>
        /// Closes the device.
        /// </summary>
        public void Dispose()
        {
            _device.IsOpen = false;
        }

        private static int Rate(FPS fps)
        {
            return fps == FPS.FPS5 ? 5 : fps == FPS.FPS15 ? 15 : 30;
        }

        private static CameraCalibration Camera((int width, int height, float horizontal, float vertical) camera)
        {
            float fx = camera.width / 2f / (float)Math.Tan(camera.horizontal * Math.PI / 360);
            float fy = camera.height / 2f / (float)Math.Tan(camera.vertical * Math.PI / 360);

            return new CameraCalibration
            {
                Intrinsics = new Intrinsics { Parameters = new float[] { camera.width / 2f, camera.height / 2f, fx, fy } },
                ResolutionWidth = camera.width,
                ResolutionHeight = camera.height
            };
        }

        // Width, height and nominal horizontal and vertical fields of view in degrees.
        private static (int, int, float, float) DepthSize(DepthMode mode)
        {
            switch (mode)
            {
                case DepthMode.NFOV_2x2Binned: return (320, 288, 75, 65);
                case DepthMode.NFOV_Unbinned: return (640, 576, 75, 65);
                case DepthMode.WFOV_2x2Binned: return (512, 512, 120, 120);
                case DepthMode.WFOV_Unbinned:
                case DepthMode.PassiveIR: return (1024, 1024, 120, 120);
                default: return (0, 0, 0, 0);
            }
        }

        private static (int, int, float, float) ColorSize(ColorResolution resolution)
        {
            switch (resolution)
            {
                case ColorResolution.R720p: return (1280, 720, 90, 59);
                case ColorResolution.R1080p: return (1920, 1080, 90, 59);
                case ColorResolution.R1440p: return (2560, 1440, 90, 59);
                case ColorResolution.R1536p: return (2048, 1536, 90, 74.3f);
                case ColorResolution.R2160p: return (3840, 2160, 90, 59);
                case ColorResolution.R3072p: return (4096, 3072, 90, 74.3f);
                default: return (0, 0, 0, 0);
            }
        }
    }

    /// <summary>
    /// The settings the cameras start with.
    /// </summary>
    public class DeviceConfiguration
    {
        /// <summary>The frame rate.</summary>
        public FPS CameraFPS { get; set; }

        /// <summary>The color image format.</summary>
        public ImageFormat ColorFormat { get; set; }

        /// <summary>The color resolution.</summary>
        public ColorResolution ColorResolution { get; set; }

        /// <summary>The depth mode.</summary>
        public DepthMode DepthMode { get; set; }

        /// <summary>Whether only captures that hold both images are delivered.</summary>
        public bool SynchronizedImagesOnly { get; set; }

        /// <summary>The wired sync role.</summary>
        public WiredSyncMode WiredSyncMode { get; set; }
    }

    /// <summary>
    /// The device's version information.
    /// </summary>
    public class HardwareVersion
    {
        /// <summary>The firmware signature.</summary>
        public FirmwareSignature FirmwareSignature { get; set; }
    }

    /// <summary>
    /// An IMU sample.
    /// </summary>
    public class ImuSample
    {
        /// <summary>The temperature in Celsius.</summary>
        public float Temperature { get; set; }

        /// <summary>The accelerometer reading in metres per second squared.</summary>
        public Vector3 AccelerometerSample { get; set; }

        /// <summary>The accelerometer timestamp.</summary>
        public TimeSpan AccelerometerTimestamp { get; set; }

        /// <summary>The gyroscope reading in radians per second.</summary>
        public Vector3 GyroSample { get; set; }

        /// <summary>The gyroscope timestamp.</summary>
        public TimeSpan GyroTimestamp { get; set; }
    }
}
