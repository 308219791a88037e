using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace LightBuzz.Kinect4Azure.Video
{
    /// <summary>
    /// Plays back a recorded video folder.
    /// </summary>
    public class VideoPlayer
    {
        /// <summary>
        /// _index is shared between the caller's thread and the playback thread. Start, the Seek
        /// setter and the playback thread's read of the next gap and its advance take _lock, so
        /// _index stays a valid frame and one gap is read at one index.
        /// </summary>
        private VideoConfiguration _configuration;
        private Thread _thread;
        private Frame _frame;
        private string _path;
        private int _index;
        private readonly object _lock = new object();
        private readonly AutoResetEvent _event = new AutoResetEvent(false);

        /// <summary>
        /// Gets or sets the collection of <see cref="DateTime"/> timestamps.
        /// </summary>
        public List<DateTime> Timestamps { get; internal set; }

        /// <summary>
        /// Gets whether the playback is active.
        /// </summary>
        public bool IsPlaying { get; internal set; }

        /// <summary>
        /// Gets the time elapsed from the start of the video file.
        /// </summary>
        public TimeSpan TimeElapsed
        {
            get
            {
                if (Timestamps != null && Timestamps.Count > 0 && _index < Timestamps.Count)
                {
                    // Elapsed time is measured from the first recorded frame, not from zero ticks.
                    return Timestamps[_index] - Timestamps[0];
                }
                else
                {
                    return TimeSpan.Zero;
                }
            }
        }

        /// <summary>
        /// Gets the number of frames in the video file.
        /// </summary>
        public int FrameCount
        {
            get
            {
                if (Timestamps != null && Timestamps.Count > 0)
                {
                    return Timestamps.Count;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Gets the frame rate of the video file.
        /// </summary>
        public int FrameRate
        {
            get
            {
                // Whole seconds on both sides of the division, so 300 frames over 10.9 s give 300
                // / 10 = 30. Recordings shorter than one second report 0.
                if (Timestamps != null && Timestamps.Count > 0 && (int)Duration.TotalSeconds > 0)
                {
                    return Timestamps.Count / (int)Duration.TotalSeconds;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Gets or sets the playback position.
        /// </summary>
        public float Seek
        {
            get
            {
                if (_index == 0)
                {
                    return 0;
                }
                else if (_index == Timestamps.Count - 1)
                {
                    return 1f;
                }
                else
                {
                    // Between the ends this is index / Count, so 50 of 100 frames gives 0.5. The
                    // last frame is forced to exactly 1.
                    return (float)(_index) / Timestamps.Count;
                }
            }

            set
            {
                lock (_lock)
                {
                    // Rounds up and clamps to a valid index before _index takes it. With 100
                    // frames, 0.5 gives 50 and 1.0 gives 100, which is clamped to 99.
                    int index = (int)Math.Ceiling(Timestamps.Count * value);

                    if (index < 0)
                    {
                        index = 0;
                    }

                    if (index >= Timestamps.Count)
                    {
                        index = Timestamps.Count - 1;
                    }

                    _index = index;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether to pause the playback.
        /// </summary>
        public bool IsPaused { get; set; }

        /// <summary>
        /// Gets or sets whether the playback loops indefinitely.
        /// </summary>
        public bool Loop { get; set; }

        /// <summary>
        /// Gets or sets the playback speed. 1.0 value is the default speed.
        /// </summary>
        public float Speed { get; set; } = 1;

        /// <summary>
        /// Gets or sets the video folder.
        /// </summary>
        public string Folder
        {
            get
            {
                return _path;
            }

            set
            {
                // The path is stored before it is validated, so Folder holds the new value even
                // when the setter throws.
                _path = value;

                if (!Directory.Exists(_path))
                {
                    throw new Exception("Video folder does not exist!");
                }

                string configurationFile = Path.Combine(_path, FileNames.Configuration + FileExtensions.Configuration);

                if (!File.Exists(configurationFile))
                {
                    throw new Exception("Invalid video configuration file!");
                }

                string configurationData = File.ReadAllText(configurationFile);

                _configuration = VideoHelper.ImportConfiguration(configurationData);

                // timestamps.timestamps is read without an existence check; a missing file throws
                // from File.ReadAllText.
                string timestampsData = File.ReadAllText(Path.Combine(_path, FileNames.Timestamps + FileExtensions.Timestamps));
                Timestamps = new List<DateTime>(VideoHelper.ImportTimestamps(timestampsData));
            }
        }

        /// <summary>
        /// Gets the maximum duration of the video file.
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                if (Timestamps != null && Timestamps.Count > 0)
                {
                    return Timestamps[Timestamps.Count - 1] - Timestamps[0];
                }
                else
                {
                    return TimeSpan.Zero;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VideoPlayer"/> class.
        /// </summary>
        public VideoPlayer()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VideoPlayer"/> class with the specified folder.
        /// </summary>
        /// <param name="path">The path to the video file.</param>
        public VideoPlayer(string path)
        {
            Folder = path;
        }

        /// <summary>
        /// Starts the asynchronous playback.
        /// </summary>
        public void Start()
        {
            // Every Start rewinds to the first frame. Only one thread is ever created, so a second
            // Start does not add another.
            lock (_lock)
            {
                _index = 0;
            }

            _event.Reset();

            if (_thread == null)
            {
                _thread = new Thread(Playback)
                {
                    IsBackground = true
                };
                _thread.Start();
            }

            IsPlaying = true;
        }

        /// <summary>
        /// Stops the asynchronous playback.
        /// </summary>
        public void Stop()
        {
            // Stop clears IsPlaying and the event; the playback thread keeps running but no longer
            // advances _index until Start.
            _event.Reset();

            IsPlaying = false;
        }

        /// <summary>
        /// Disposes this instance, freeing all of its data.
        /// </summary>
        public void Dispose()
        {
            // Signals the event that the playback loop polls. The loop exits after its current
            // sleep, and Join waits for that.
            _event.Set();

            _thread?.Join();
        }

        /// <summary>
        /// Updates this instance. Must be called once per frame.
        /// </summary>
        public Frame Update()
        {
            // Update needs Folder to have been set first, since Timestamps and _configuration are
            // only loaded there.
            DateTime timestamp = Timestamps[_index];

            // Files are read again only when the index has moved to a different timestamp.
            // Repeated calls on the same frame return the cached Frame.
            if (_frame == null || _frame.Timestamp != timestamp)
            {
                long ticks = timestamp.Ticks;

                string colorPath = Path.Combine(Folder, ticks + FileExtensions.Color);
                string depthPath = Path.Combine(Folder, ticks + FileExtensions.Depth);
                string userPath = Path.Combine(Folder, ticks + FileExtensions.User);
                string bodyPath = Path.Combine(Folder, ticks + FileExtensions.Body);
                string imuPath = Path.Combine(Folder, ticks + FileExtensions.IMU);
                string floorPath = Path.Combine(Folder, ticks + FileExtensions.Floor);

                ColorFrameSource colorFrame = null;
                DepthFrameSource depthFrame = null;
                UserFrameSource userFrame = null;
                BodyFrameSource bodyFrame = null;
                IMUFrameSource imuFrame = null;
                FloorFrameSource floorFrame = null;

                // Each stream is optional per frame. A missing file leaves that source null in the
                // returned Frame.
                if (File.Exists(colorPath))
                {
                    // Colour and depth dimensions come from the recording's configuration, not
                    // from the files themselves.
                    colorFrame = VideoHelper.ImportColorData(File.ReadAllBytes(colorPath), _configuration.ColorResolution.Width, _configuration.ColorResolution.Height);
                }

                if (File.Exists(depthPath))
                {
                    depthFrame = new DepthFrameSource()
                    {
                        Width = _configuration.DepthResolution.Width,
                        Height = _configuration.DepthResolution.Height,
                        Data = VideoHelper.ImportDepthData(File.ReadAllBytes(depthPath))
                    };
                }

                if (File.Exists(userPath))
                {
                    userFrame = new UserFrameSource
                    {
                        Width = _configuration.DepthResolution.Width,
                        Height = _configuration.DepthResolution.Height,
                        Data = VideoHelper.ImportUserData(File.ReadAllBytes(userPath))
                    };
                }

                if (File.Exists(bodyPath))
                {
                    bodyFrame = new BodyFrameSource
                    {
                        Bodies = new List<Body>(VideoHelper.ImportBodyData(File.ReadAllText(bodyPath)))
                    };
                }

                if (File.Exists(imuPath))
                {
                    imuFrame = VideoHelper.ImportIMUData(File.ReadAllText(imuPath));
                }

                if (File.Exists(floorPath))
                {
                    floorFrame = VideoHelper.ImportFloorData(File.ReadAllText(floorPath));
                }

                _frame = new Frame
                {
                    Timestamp = timestamp,
                    ColorFrameSource = colorFrame,
                    DepthFrameSource = depthFrame,
                    UserFrameSource = userFrame,
                    BodyFrameSource = bodyFrame,
                    IMUFrameSource = imuFrame,
                    FloorFrameSource = floorFrame,
                };
            }

            return _frame;
        }

        #region Thread logic

        private void Playback()
        {
            // WaitOne(0) does not block; it only checks whether Dispose has set the event.
            while (!_event.WaitOne(0))
            {
                if (_index < Timestamps.Count)
                {
                    TimeSpan deltaTimeDifference = TimeSpan.Zero;

                    lock (_lock)
                    {
                        DateTime deltaTimeCurrent = Timestamps[_index];

                        if (_index < Timestamps.Count - 1)
                        {
                            deltaTimeDifference = Timestamps[_index + 1] - deltaTimeCurrent;
                        }
                    }

                    // Speed scales the delay between frames. A 33 ms gap plays in about 16 ms at
                    // speed 2. Speed 0 or below is treated as 0.1, which stretches the gap to 330
                    // ms.
                    float speed = Math.Max(0.1f, Speed); // Minimum speed is 0.1f
                    // The wait is the recorded gap to the next frame; the last frame has no next
                    // one, so it waits 0.
                    Thread.Sleep((int)(deltaTimeDifference.TotalMilliseconds / speed));

                    if (Loop && IsPlaying && !IsPaused)
                    {
                        // With Loop set, the last index wraps to 0 while playing, and the next
                        // pass shows frame 0 before advancing.
                        if (_index == Timestamps.Count - 1)
                        {
                            _index = 0;
                            continue;
                        }
                    }

                    if (IsPlaying && !IsPaused)
                    {
                        // Without Loop the index stops at the last frame and the loop keeps
                        // running until Dispose.
                        lock (_lock)
                        {
                            if (_index + 1 < Timestamps.Count)
                            {
                                _index++;
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }
}
