using Microsoft.Azure.Kinect.BodyTracking;
using System;
using UnityEngine;
using K4A = Microsoft.Azure.Kinect.Sensor;

namespace LightBuzz.Kinect4Azure
{
    /// <summary>
    /// Represents the configuration of the Kinect sensor and the body tracking process.
    /// </summary>
    [Serializable]
    public class Configuration
    {
        /// <summary>
        /// Default values for every serialized field below; they are also what a fresh instance or
        /// a newly added component shows in the Unity inspector.
        /// </summary>
        public const int DefaultDeviceIndex = 0;
        public const FramesPerSecond DefaultFramePerSecond = FramesPerSecond.FPS_30;
        public const DepthMode DefaultDepthMode = DepthMode.NFOV_Unbinned;
        public const ColorFormat DefaultColorFormat = ColorFormat.MJPG;
        public const ColorResolution DefaultColorResolution = ColorResolution.ColorResolution_1080P;
        public const bool DefaultSyncedImagesOnly = true;
        public const K4A.WiredSyncMode DefaultWiredSyncMode = K4A.WiredSyncMode.Standalone;
        public const bool DefaultEnableColorPointCloud = false;
        public const bool DefaultEnableDepthPointCloud = false;
        public const bool DefaultEnableFloorTracking = false;
        public const bool DefaultEnableIMU = false;
        public const float DefaultSmoothing = 0.1f;
        public const TrackerProcessingMode DefaultProcessingMode = TrackerProcessingMode.DirectML;
        public const SensorOrientation DefaultSensorOrientation = SensorOrientation.Default;
        public const int DefaultGpuDeviceId = 0;
        public const string DefaultModelPath = "dnn_model_2_0_lite_op11.onnx";
        public const int DefaultTimeout = 0;
        public const bool DefaultEnableBodyTracking = true;

        /// <summary>
        /// The Range attributes here and on the smoothing field only limit the inspector slider;
        /// the property setters accept any value.
        /// </summary>
        [Header("Kinect Sensor")]
        [SerializeField]
        [Tooltip("The index of the Kinect device to use")]
        [Range(0, 10)]
        private int _deviceIndex = DefaultDeviceIndex;

        [SerializeField]
        private FramesPerSecond _framePerSecond = DefaultFramePerSecond;

        [SerializeField]
        private DepthMode _depthMode = DefaultDepthMode;

        [SerializeField]
        private ColorFormat _colorFormat = DefaultColorFormat;

        [SerializeField]
        private ColorResolution _colorResolution = DefaultColorResolution;

        [SerializeField]
        private bool _syncedImagesOnly = DefaultSyncedImagesOnly;

        [SerializeField]
        private K4A.WiredSyncMode _wiredSyncMode = DefaultWiredSyncMode;

        [SerializeField]
        [Tooltip("Enable the IMU")]
        private bool _enableIMU = DefaultEnableIMU;

        [SerializeField]
        [Tooltip("Enable color point cloud")]
        private bool _enableColorPointCloud = DefaultEnableColorPointCloud;

        [SerializeField]
        [Tooltip("Enable depth point cloud")]
        private bool _enableDepthPointCloud = DefaultEnableDepthPointCloud;

        [SerializeField]
        [Tooltip("Enable floor tracking")]
        private bool _enableFloorTracking = DefaultEnableFloorTracking;

        [Header("Kinect Body Tracking")]
        [SerializeField]
        private bool _enableBodyTracking = DefaultEnableBodyTracking;

        /// <summary>
        /// Kept in 0 to 1 by the inspector only; setting Smoothing from code is not clamped.
        /// </summary>
        [SerializeField]
        [Range(0, 1)]
        private float _smoothing = DefaultSmoothing;

        [SerializeField]
        private TrackerProcessingMode _processingMode = DefaultProcessingMode;

        [SerializeField]
        private SensorOrientation _sensorOrientation = DefaultSensorOrientation;

        [SerializeField]
        private int _gpuDeviceId = DefaultGpuDeviceId;

        /// <summary>
        /// The default is a bare file name, not a full path, so where the file is looked up is left
        /// to the code that loads it.
        /// </summary>
        [SerializeField]
        private string _modelPath = DefaultModelPath;

        [SerializeField]
        private int _timeout = DefaultTimeout;

        /// <summary>
        /// Gets or sets the index of the Kinect device to use.
        /// </summary>
        public int DeviceIndex
        {
            get { return _deviceIndex; }
            set { _deviceIndex = value; }
        }

        /// <summary>
        /// Gets or sets the frame rate of the Kinect sensor.
        /// </summary>
        public FramesPerSecond FPS
        {
            get { return _framePerSecond; }
            set { _framePerSecond = value; }
        }

        /// <summary>
        /// Gets or sets the depth mode of the Kinect sensor.
        /// </summary>
        public DepthMode DepthMode
        {
            get { return _depthMode; }
            set { _depthMode = value; }
        }

        /// <summary>
        /// Gets or sets the color format of the Kinect sensor.
        /// </summary>
        public ColorFormat ColorFormat
        {
            get { return _colorFormat; }
            set { _colorFormat = value; }
        }

        /// <summary>
        /// Gets or sets the color resolution of the Kinect sensor.
        /// </summary>
        public ColorResolution ColorResolution
        {
            get { return _colorResolution; }
            set { _colorResolution = value; }
        }

        /// <summary>
        /// Get or sets whether to use synchronized images only.
        /// </summary>
        public bool SyncedImagesOnly
        {
            get { return _syncedImagesOnly; }
            set { _syncedImagesOnly = value; }
        }

        /// <summary>
        /// Gets or sets the wired sync mode of the Kinect sensor.
        /// </summary>
        public K4A.WiredSyncMode WiredSyncMode
        {
            get { return _wiredSyncMode; }
            set { _wiredSyncMode = value; }
        }

        /// <summary>
        /// Gets or sets whether to enable the IMU frame output.
        /// </summary>
        public bool EnableIMU
        {
            get { return _enableIMU; }
            set { _enableIMU = value; }
        }

        /// <summary>
        /// Gets or sets whether to enable color point cloud.
        /// </summary>
        public bool EnableColorPointCloud
        {
            get { return _enableColorPointCloud; }
            set { _enableColorPointCloud = value; }
        }

        /// <summary>
        /// Gets or sets whether to enable depth point cloud.
        /// </summary>
        public bool EnableDepthPointCloud
        {
            get { return _enableDepthPointCloud; }
            set { _enableDepthPointCloud = value; }
        }

        /// <summary>
        /// Gets or sets whether to enable floor tracking.
        /// </summary>
        public bool EnableFloorTracking
        {
            get { return _enableFloorTracking; }
            set { _enableFloorTracking = value; }
        }

        /// <summary>
        /// Gets or sets the smoothing value of the Kinect SDK algorithm.
        /// </summary>
        public float Smoothing
        {
            get { return _smoothing; }
            set { _smoothing = value; }
        }

        /// <summary>
        /// Gets or sets the processing mode of the Kinect SDK algorithm.
        /// </summary>
        public TrackerProcessingMode ProcessingMode
        {
            get { return _processingMode; }
            set { _processingMode = value; }
        }

        /// <summary>
        /// Gets or sets the orientation of the Kinect sensor.
        /// </summary>
        public SensorOrientation SensorOrientation
        {
            get { return _sensorOrientation; }
            set { _sensorOrientation = value; }
        }

        /// <summary>
        /// Gets or sets the GPU device to use for the body tracking process.
        /// </summary>
        public int GpuDeviceId
        {
            get { return _gpuDeviceId; }
            set { _gpuDeviceId = value; }
        }

        /// <summary>
        /// Gets or sets the path to the neural network model file.
        /// </summary>
        public string ModelPath
        {
            get { return _modelPath; }
            set { _modelPath = value; }
        }

        /// <summary>
        /// Gets or sets the time out of the Kinect play back algorithm.
        /// </summary>
        public int Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }

        /// <summary>
        /// Gets or sets whether to enable body tracking.
        /// </summary>
        public bool EnableBodyTracking
        {
            get { return _enableBodyTracking; }
            set { _enableBodyTracking = value; }
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>True if the specified object is equal to the current object, otherwise false.</returns>
        public override bool Equals(object obj)
        {
            // Only frame rate, depth mode, colour format, colour resolution, synced-images flag,
            // smoothing and timeout are compared. Device index, wired sync mode, IMU, point cloud,
            // floor, body tracking, processing mode, orientation, GPU id and model path play no
            // part in equality.
            Configuration config = obj as Configuration;
            return (config != null
                && FPS == config.FPS
                && DepthMode == config.DepthMode
                && ColorFormat == config.ColorFormat
                && ColorResolution == config.ColorResolution
                && SyncedImagesOnly == config.SyncedImagesOnly
                && Smoothing == config.Smoothing
                && Timeout == config.Timeout);
        }

        /// <summary>
        /// Returns the hash code for the current object.
        /// </summary>
        /// <returns>The hash code for the current object.</returns>
        public override int GetHashCode()
        {
            // XOR of the hashes of the fields that Equals compares, so equal configurations hash
            // alike; the order of terms does not change the result.
            return FPS.GetHashCode()
                ^ DepthMode.GetHashCode()
                ^ ColorFormat.GetHashCode()
                ^ ColorResolution.GetHashCode()
                ^ SyncedImagesOnly.GetHashCode()
                ^ Smoothing.GetHashCode()
                ^ Timeout.GetHashCode();
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // Smoothing is written with two decimals in the current culture, so 0.1 shows as
            // "0.10", or "0,10" under a comma-decimal culture. IMU, floor and body tracking
            // settings are not included.
            return "Device Index: " + DeviceIndex +
                ", Frame Rate: " + FPS +
                ", Depth Mode: " + DepthMode +
                ", Color Format: " + ColorFormat +
                ", Color Resolution: " + ColorResolution +
                ", Synced Images Only: " + SyncedImagesOnly +
                ", Wired Sync Mode: " + WiredSyncMode +
                ", Color Point Cloud Enabled: " + EnableColorPointCloud +
                ", Depth Point Cloud Enabled: " + EnableDepthPointCloud +
                ", Smoothing: " + Smoothing.ToString("N2") +
                ", Timeout: " + Timeout;
        }
    }
}
