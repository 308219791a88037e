using Microsoft.Azure.Kinect.BodyTracking;
using Microsoft.Azure.Kinect.Sensor;

using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace LightBuzz.Kinect4Azure
{
	/// <summary>
	/// Provides access to the Kinect for Azure SDK services.
	/// </summary>
	public sealed class KinectSensor
	{
		/// <summary>
		/// This event is fired every time a new frame is captured.
		/// </summary>
		public event EventHandler<FrameEventArgs> FrameArrived;

		/// <summary>
		/// Gets the camera type.
		/// </summary>
		public CameraType CameraType { get; set; }

		/// <summary>
		/// Gets the serial number associated with the current device.
		/// </summary>
		public string SerialNumber { get; internal set; } = string.Empty;

		/// <summary>
		/// Gets the hardware version information.
		/// </summary>
		public HardwareVersion Version { get; internal set; }

		/// <summary>
		/// If <see langword="true"/>, a cable is connected to the sync-in jack of the device.
		/// </summary>
		public bool SyncInJackConnected { get; internal set; }

		/// <summary>
		/// If <see langword="true"/>, a cable is connected to the sync-out jack of the device.
		/// </summary>
		public bool SyncOutJackConnected { get; internal set; }

		/// <summary>
		/// If <see langword="true"/>, the sensors are open and ready to stream.
		/// </summary>
		public bool IsOpen
        {
            get
            {
                return _isOpen;
            }
        }

        /// <summary>
        /// If <see langword="true"/>, the sensors are streaming.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return _isRunning;
            }
        }

        /// <summary>
        /// Gets the instance of <see cref="CoordinateMapper"/>.
        /// </summary>
        public CoordinateMapper CoordinateMapper { get; internal set; }

        /// <summary>
        /// Signalled by the streaming task once teardown has run, so Close can block until the
        /// device is released.
        /// </summary>
        private readonly AutoResetEvent _streamingEvent = new AutoResetEvent(false);
        /// <summary>
        /// Cancelling this token is the only way the streaming loop ends without an exception.
        /// </summary>
        private readonly CancellationTokenSource _tokenSource = new CancellationTokenSource();

        private Device _kinect;
        private Tracker _tracker;

        /// <summary>
        /// Written by the streaming task and read by Update on the caller's thread, hence volatile.
        /// </summary>
        private volatile Frame _frame;
        /// <summary>
        /// Lets Update hand out each frame at most once.
        /// </summary>
        private DateTime _lastRequestedTimestamp;
        private volatile bool _isOpen;
        private volatile bool _isRunning;

        /// <summary>
        /// Gets the last known working configuration from a previously open session.
        /// </summary>
        public Configuration Configuration { get; internal set; }

        /// <summary>
        /// Gets the number of connected Kinect for Azure devices.
        /// </summary>
        public static int Count
        {
            get
            {
                // This queries the installed devices on every call.
                return Device.GetInstalledCount();
            }
        }

        internal KinectSensor()
		{
            // Configuration is never null after construction, even without an object initializer.
            if (Configuration == null)
            {
                Configuration = new Configuration();
            }
		}

        /// <summary>
        /// Creates a connection to the Kinect for Azure device that corresponds to the specified <paramref name="configuration"/>.
        /// </summary>
        /// <param name="configuration"></param>
        /// <returns></returns>
        public static KinectSensor Create(Configuration configuration)
		{
            // Null means no device is installed. An open failure still returns a sensor, with
            // IsOpen false.
            if (Count <= 0) return null;
            if (configuration == null) configuration = new Configuration();

            KinectSensor kinect = new KinectSensor()
            {
                Configuration = configuration
            };

            // Failures after the device opens are logged, not thrown, so callers must check
            // IsOpen.
            kinect.TryOpen();

            return kinect;
		}

		/// <summary>
		/// Creates a connection to the Kinect for Azure device that corresponds to the specified <paramref name="index"/>.
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public static KinectSensor Create(int index)
		{
            return Create(new Configuration()
            {
                DeviceIndex = index
            });
		}

        /// <summary>
        /// Gets the connection to the default Kinect for Azure device.
        /// </summary>
        /// <returns></returns>
        public static KinectSensor GetDefault()
        {
            return Create(new Configuration());
        }

        private void TryOpen()
        {
			_isOpen = false;

            // This call sits outside the try, so its exceptions reach the caller of Create.
            _kinect = Device.Open(Configuration.DeviceIndex);

			try
			{
				if (_kinect != null)
				{
                    SerialNumber = _kinect.SerialNum;
                    Version = _kinect.Version;
                    SyncInJackConnected = _kinect.SyncInJackConnected;
                    SyncOutJackConnected = _kinect.SyncOutJackConnected;
                    CameraType = _kinect.Version.FirmwareSignature.ToString() == "Msft" ? CameraType.Kinect : CameraType.Orbbec;

					_isOpen = true;
				}
			}
			catch (Exception ex)
			{
				// This error usually means that the sensor is not connected,
				// has a power supply problem, is used by another application, or has a firmware mismatch.
				Logger.Log(ex.ToString(), LogType.Error, "LIGHTBUZZ");
			}
		}

		/// <summary>
		/// Opens the active connection to the specified <see cref="KinectSensor"/>.
		/// </summary>
		public void Open()
		{
            if (_isRunning)
            {
                Logger.Log($"{CameraType} sensor {Configuration.DeviceIndex} ({SerialNumber}) is already running. Close the sensor and open it again.", LogType.Warning, "LIGHTBUZZ");
                return;
            }

            // Streaming runs on a thread-pool task whose result is discarded. Stream logs its own
            // exceptions, so nothing surfaces here.
            _ = Task.Run(Stream, _tokenSource.Token);
		}

        private void Stream()
        {
			try
			{
                if (_kinect != null)
                {
                    _kinect.StartCameras(new DeviceConfiguration()
                    {
                        CameraFPS = Configuration.FPS.ToKinectFPS(),
                        ColorFormat = Configuration.ColorFormat.ToKinectColorFormat(),
                        ColorResolution = Configuration.ColorResolution.ToKinectColorResolution(),
                        DepthMode = Configuration.DepthMode.ToKinectDepthMode(),
                        SynchronizedImagesOnly = Configuration.SyncedImagesOnly,
                        WiredSyncMode = Configuration.WiredSyncMode
                    });

                    // The IMU is also started for floor tracking, because floor detection uses the
                    // IMU sample.
                    if (Configuration.EnableIMU ||
                        Configuration.EnableFloorTracking)
                    {
                        _kinect.StartImu();
                    }

                    // Calibration is read after StartCameras so it matches the configured depth
                    // mode and color resolution. The mapper and the tracker share it.
                    Calibration calibration = _kinect.GetCalibration();

                    CoordinateMapper = new CoordinateMapper(calibration);

                    if (Configuration.EnableBodyTracking)
                    {
                        TrackerConfiguration tracker_config = new TrackerConfiguration()
                        {
                            ProcessingMode = Configuration.ProcessingMode,
                            SensorOrientation = Configuration.SensorOrientation,
                            GpuDeviceId = Configuration.GpuDeviceId
                        };

                        if (Configuration.ProcessingMode != TrackerProcessingMode.DirectML)
                        {
                            Logger.Log($"{CameraType} sensor {Configuration.DeviceIndex} ({SerialNumber}): We recommend the {TrackerProcessingMode.DirectML} processing mode. Unlike the other options, DirectML works on any GPU.", LogType.Warning, "LIGHTBUZZ");
                        }

                        if (!string.IsNullOrWhiteSpace(Configuration.ModelPath))
                        {
                            tracker_config.ModelPath = Configuration.ModelPath;

                            if (!File.Exists(Configuration.ModelPath))
                            {
                                Logger.Log($"{CameraType} sensor {Configuration.DeviceIndex} ({SerialNumber}): Pose model file does not exist.", LogType.Error, "LIGHTBUZZ");
                            }
                        }

                        _tracker = Tracker.Create(calibration, tracker_config);

                        _tracker.SetTemporalSmooting(Configuration.Smoothing);
                    }
                    else
                    {
                        Logger.Log($"{CameraType} sensor {Configuration.DeviceIndex} ({SerialNumber}): Body tracking is <b>not</b> enabled. If you need body tracking, check <b>Enable Body Tracking</b> in your configuration settings."
                            , LogType.Warning, "LIGHTBUZZ");
                    }
                }

				 // Open's guard reads this flag, and it only becomes true once start-up has
				 // finished.
				 _isRunning = true;

				Logger.Log($"{CameraType} sensor {Configuration.DeviceIndex} ({SerialNumber}): Streaming started.", LogType.Info, "LIGHTBUZZ");

				while (!_tokenSource.IsCancellationRequested)
                {
                    if (_isOpen)
                    {
                        ColorFrameSource colorSource = null;
                        DepthFrameSource depthSource = null;
                        UserFrameSource userSource = null;
                        BodyFrameSource bodySource = null;
                        IMUFrameSource imuSource = null;
                        FloorFrameSource floorSource = null;

                        // First, try to get IMU data.
                        ImuSample imu_sample = null;

                        if (Configuration.EnableIMU || 
                            Configuration.EnableFloorTracking)
                        {
                            // The IMU sample stays null when neither IMU nor floor tracking is
                            // enabled.
                            imu_sample = _kinect?.GetImuSample();
                        }

                        // Then try to get images data.
                        using (Capture capture = _kinect?.GetCapture())
                        {
                            // In tracking mode the capture goes to the tracker and this branch
                            // raises no frame. Frames then come only from tracker results below,
                            // which may lag the newest capture.
                            if (_tracker != null)
                            {
                                _tracker.EnqueueCapture(capture);
                            }
                            else
                            {
                                // Basic image data.
                                Image color_image = capture.Color;
                                Image depth_image = capture.Depth;

                                // The mapper must hold this capture's images before the color
                                // point cloud is built.
                                CoordinateMapper.Update(color_image, depth_image);

                                colorSource = ColorFrameSource.Create(color_image, CoordinateMapper, Configuration.EnableColorPointCloud);
                                depthSource = DepthFrameSource.Create(depth_image, CoordinateMapper, Configuration.EnableDepthPointCloud, Configuration.EnableFloorTracking);
                                imuSource = IMUFrameSource.Create(imu_sample, Configuration.EnableIMU, Configuration.EnableFloorTracking);
                                floorSource = FloorFrameSource.Create(depthSource, imuSource, CoordinateMapper, Configuration.EnableFloorTracking);

                                Frame frame = new Frame()
                                {
                                    Timestamp = DateTime.Now,
                                    ColorFrameSource = colorSource,
                                    DepthFrameSource = depthSource,
                                    UserFrameSource = userSource,
                                    BodyFrameSource = bodySource,
                                    IMUFrameSource = imuSource,
                                    FloorFrameSource = floorSource
                                };

                                // _frame is stored before the event so Update sees it too.
                                // Handlers run on the streaming thread, so a slow handler delays
                                // the next capture.
                                _frame = frame;
                                FrameArrived?.Invoke(this, new FrameEventArgs() { Frame = frame });
                            }
                        }

                        // If body tracking is enabled, retrieve body tracking data.
                        if (_tracker != null)
                        {
                            // A zero timeout with no throw returns null when no result is ready,
                            // so the loop never waits on the tracker.
                            using (Microsoft.Azure.Kinect.BodyTracking.Frame frame = _tracker.PopResult(TimeSpan.Zero, false))
                            {
                                if (frame != null)
                                {
                                    Capture capture = frame.Capture;

                                    Image color_image = capture.Color;
                                    Image depth_image = capture.Depth;

                                    // The result's own capture is used, not the newest one, so
                                    // images and bodies describe the same moment.
                                    CoordinateMapper.Update(color_image, depth_image);

                                    colorSource = ColorFrameSource.Create(color_image, CoordinateMapper, Configuration.EnableColorPointCloud);
                                    depthSource = DepthFrameSource.Create(depth_image, CoordinateMapper, Configuration.EnableDepthPointCloud, Configuration.EnableFloorTracking);
                                    userSource = UserFrameSource.Create(frame);
                                    bodySource = BodyFrameSource.Create(frame, CoordinateMapper);
                                    // The IMU sample read at the top of this pass is reused, even
                                    // though the tracker result may come from an earlier capture.
                                    imuSource = IMUFrameSource.Create(imu_sample, Configuration.EnableIMU, Configuration.EnableFloorTracking);
                                    floorSource = FloorFrameSource.Create(depthSource, imuSource, CoordinateMapper, Configuration.EnableFloorTracking);

                                    Frame result = new Frame()
                                    {
                                        Timestamp = DateTime.Now,
                                        ColorFrameSource = colorSource,
                                        DepthFrameSource = depthSource,
                                        UserFrameSource = userSource,
                                        BodyFrameSource = bodySource,
                                        IMUFrameSource = imuSource,
                                        FloorFrameSource = floorSource
                                    };

                                    _frame = result;
                                    FrameArrived?.Invoke(this, new FrameEventArgs() { Frame = result });
                                }
                            }
                        }
                    }
                }
            }
			catch (Exception ex)
			{
				// Exceptions end streaming and are logged; the finally block still releases the
				// device.
				Logger.Log($"{ex}", LogType.Error, "LIGHTBUZZ");
			}
			finally
			{
				_isOpen = false;

                // The tracker is shut down before the cameras stop. Running is cleared and the
                // event set last, so a waiting Close returns only after the device is disposed.
                CoordinateMapper?.Release();
                _tracker?.Shutdown();
                _tracker?.Dispose();
                _tracker = null;
                _kinect?.StopCameras();
                _kinect?.StopImu();
                _kinect?.Dispose();
                _kinect = null;
                _isRunning = false;
                _streamingEvent.Set();

                Logger.Log($"{CameraType} sensor {Configuration.DeviceIndex} ({SerialNumber}): Streaming stopped.", LogType.Info, "LIGHTBUZZ");
            }
        }

        private void OnSend(object state)
        {
            FrameArrived?.Invoke(this, new FrameEventArgs() { Frame = (Frame)state });
        }

        /// <summary>
        /// Closes any active connections to the Kinect sensor.
        /// </summary>
        public void Close()
        {
			// Cleared first so Update returns null at once and the loop stops producing frames.
			_isOpen = false;

            // A second Close finds the source cancelled and disposed, and leaves it.
            if (!_tokenSource.IsCancellationRequested)
            {
                _tokenSource.Cancel();
                _tokenSource.Dispose();
            }

            // Waits until all the sensors are disposed.
            while (_isRunning)
            {
                // If streaming never started, _isRunning is false and Close returns without
                // waiting.
                _streamingEvent.WaitOne();
            }

            Logger.Log($"{CameraType} sensor {Configuration.DeviceIndex} ({SerialNumber}) closed.", LogType.Info, "LIGHTBUZZ");
        }

        /// <summary>
        /// Gets the current frame.
        /// </summary>
        /// <returns></returns>
        public Frame Update()
        {
            if (!_isOpen) return null;
            if (_frame == null) return null;
            // Timestamps come from DateTime.Now. A frame stamped the same as the last one returned
            // counts as already seen, and null is returned.
            if (_frame.Timestamp <= _lastRequestedTimestamp) return null;

            _lastRequestedTimestamp = _frame.Timestamp;

            return _frame;
        }

        public override bool Equals(object obj)
        {
            KinectSensor kinect = obj as KinectSensor;

            if (kinect == null) return false;

            // Identity is the device index alone, so two instances opened for index 0 compare
            // equal.
            return Configuration.DeviceIndex == kinect.Configuration.DeviceIndex;
        }

        public override int GetHashCode()
        {
            // Matches Equals by hashing only the device index.
            if (Configuration == null) return 0;

            return Configuration.DeviceIndex.GetHashCode();
        }

        public override string ToString()
        {
            return _kinect?.ToString() ?? base.ToString();
        }
    }
}
