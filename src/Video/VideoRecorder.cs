using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace LightBuzz.Kinect4Azure.Video
{
    /// <summary>
    /// Azure Kinect Body Tracking video recorder
    /// </summary>
    public class VideoRecorder
    {
        /// <summary>
        /// The recording configuration settings.
        /// </summary>
        public VideoConfiguration Configuration  { get; set; }

        /// <summary>
        /// Indicates whether the recorder is currently recording.
        /// </summary>
        public bool IsRecording { get; protected set; }

        /// <summary>
        /// Indicates whether the recorder is currently saving.
        /// </summary>
        public bool IsSaving { get; protected set; }

        /// <summary>
        /// Gets the timestamps of the recorded frames.
        /// </summary>
        public HashSet<DateTime> Timestamps { get; protected set; } = new HashSet<DateTime>();

        /// <summary>
        /// Occurs when the recording has started.
        /// </summary>
        public event Action OnRecordingStarted;

        /// <summary>
        /// Occurs when the recording has stopped.
        /// </summary>
        public event Action OnRecordingStopped;

        /// <summary>
        /// Occurs when the recording has completed.
        /// </summary>
        public event Action OnRecordingCompleted;

        private readonly object _lock = new object();

        private readonly Queue<Frame> _queue = new Queue<Frame>();

        private Thread _thread;

        private readonly AutoResetEvent _event = new AutoResetEvent(false);

        /// <summary>
        /// Initializes a new instance of the <see cref="VideoRecorder" /> class.
        /// </summary>
        public VideoRecorder()
        {
            Configuration = new VideoConfiguration();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VideoRecorder" /> class.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        public VideoRecorder(VideoConfiguration configuration)
        {
            Configuration = configuration;
        }

        /// <summary>
        /// Starts the video recording.
        /// </summary>
        public void Start()
        {
            // Any existing folder at this path is deleted with all its contents, so each recording
            // starts empty.
            if (Directory.Exists(Configuration.Path))
            {
                Directory.Delete(Configuration.Path, true);
            }

            Directory.CreateDirectory(Configuration.Path);

            // Under the lock, so the worker never dequeues from or adds to what is being cleared.
            lock (_lock)
            {
                _queue.Clear();
                Timestamps.Clear();
            }

            _event.Reset();

            // The worker thread is created once and reused by later recordings.
            if (_thread == null)
            {
                _thread = new Thread(Record) { IsBackground = true };
                _thread.Start();
            }

            IsRecording = true;
            // IsSaving stays true after Stop so the worker writes the closing files once the queue
            // empties.
            IsSaving = true;

            OnRecordingStarted?.Invoke();
        }

        /// <summary>
        /// Stops the video recording.
        /// </summary>
        public void Stop()
        {
            IsRecording = false;
            // Frames already queued are still written, and OnRecordingCompleted follows later on
            // the worker thread.
            OnRecordingStopped?.Invoke();
        }

        /// <summary>
        /// Records the current Azure Kinect frame.
        /// </summary>
        /// <param name="frame">The frame to record.</param>
        public void Update(Frame frame)
        {
            if (IsRecording)
            {
                lock (_lock)
                {
                    // The queued item is the result of Frame.Create, not the caller's frame.
                    _queue.Enqueue(Frame.Create(frame));
                }
            }
        }

        /// <summary>
        /// Releases the recorder.
        /// </summary>
        public void Dispose()
        {
            // Handlers are removed first so no events are raised while the worker shuts down.
            OnRecordingStarted  = null;
            OnRecordingStopped  = null;
            OnRecordingCompleted = null;

            _event.Set();

            // Blocks until the worker loop sees the signal and exits.
            _thread?.Join();
        }

        private void Record()
        {
            // The worker polls without blocking and keeps running across recordings until Dispose
            // signals the event.
            while (!_event.WaitOne(0))
            {
                if (_queue.Count > 0)
                {
                    Frame frame;

                    lock (_lock)
                    {
                        // Start may have cleared the queue since it was counted.
                        frame = _queue.Count > 0 ? _queue.Dequeue() : null;
                    }

                    if (frame != null)
                    {
                        // Ticks become the file name prefix, e.g. 637000000000000000.color; two
                        // frames with equal ticks overwrite the same files, and the HashSet keeps
                        // one timestamp.
                        long timestamp = frame.Timestamp.Ticks;

                        string pathColor = Path.Combine(Configuration.Path, timestamp + FileExtensions.Color);
                        string pathDepth = Path.Combine(Configuration.Path, timestamp + FileExtensions.Depth);
                        string pathUser  = Path.Combine(Configuration.Path, timestamp + FileExtensions.User);
                        string pathBody  = Path.Combine(Configuration.Path, timestamp + FileExtensions.Body);
                        string pathIMU   = Path.Combine(Configuration.Path, timestamp + FileExtensions.IMU);
                        string pathFloor = Path.Combine(Configuration.Path, timestamp + FileExtensions.Floor);

                        // Each stream file is written only when it is enabled in the configuration
                        // and present in the frame.
                        if (Configuration.RecordColor && frame.ColorFrameSource?.Data != null)
                        {
                            byte[] data = VideoHelper.Export(frame.ColorFrameSource);
                            File.WriteAllBytes(pathColor, data);
                        }

                        if (Configuration.RecordDepth && frame.DepthFrameSource != null)
                        {
                            byte[] data = VideoHelper.Export(frame.DepthFrameSource);
                            File.WriteAllBytes(pathDepth, data);
                        }

                        if (Configuration.RecordBody && frame.BodyFrameSource != null)
                        {
                            string body = VideoHelper.Export(frame.BodyFrameSource.Bodies);
                            File.WriteAllText(pathBody, body);
                        }

                        if (Configuration.RecordUser && frame.UserFrameSource != null)
                        {
                            byte[] data = VideoHelper.Export(frame.UserFrameSource);
                            File.WriteAllBytes(pathUser, data);
                        }

                        if (Configuration.RecordIMU && frame.IMUFrameSource != null)
                        {
                            string imu = VideoHelper.Export(frame.IMUFrameSource);
                            File.WriteAllText(pathIMU, imu);
                        }

                        if (Configuration.RecordFloor && frame.FloorFrameSource != null)
                        {
                            string floor = VideoHelper.Export(frame.FloorFrameSource);
                            File.WriteAllText(pathFloor, floor);
                        }

                        // Added only after this frame's files are written.
                        lock (_lock)
                        {
                            Timestamps.Add(frame.Timestamp);
                        }
                    }
                }
                else if (IsSaving && !IsRecording && _queue.Count == 0)
                {
                    // Reached only after Stop, once every queued frame is written, so the settings
                    // and timestamp files come last; clearing IsSaving makes this run once per
                    // recording.
                    string pathConfiguration = Path.Combine(Configuration.Path, FileNames.Configuration + FileExtensions.Configuration);
                    string pathTimestamps    = Path.Combine(Configuration.Path, FileNames.Timestamps + FileExtensions.Timestamps);

                    string configuration = VideoHelper.Export(Configuration);
                    string timestamps;

                    lock (_lock)
                    {
                        timestamps = VideoHelper.Export(Timestamps);
                    }

                    File.WriteAllText(pathConfiguration, configuration);
                    File.WriteAllText(pathTimestamps, timestamps);
                    
                    IsSaving = false;

                    OnRecordingCompleted?.Invoke();
                }
            }
        }
    }
}
