// Stand-in for the body-tracking SDK (Microsoft.Azure.Kinect.BodyTracking). Its network needs the
// SDK's runtime and a GPU, so the stand-in tracker finds no body itself: each result holds the
// capture it was given and the bodies that the caller put in view of the stand-in device.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Microsoft.Azure.Kinect.Sensor;

namespace Microsoft.Azure.Kinect.BodyTracking
{
    /// <summary>
    /// The joints of a skeleton.
    /// </summary>
    public enum JointId
    {
        /// <summary>Pelvis.</summary>
        Pelvis,
        /// <summary>Spine at the navel.</summary>
        SpineNavel,
        /// <summary>Spine at the chest.</summary>
        SpineChest,
        /// <summary>Neck.</summary>
        Neck,
        /// <summary>Left clavicle.</summary>
        ClavicleLeft,
        /// <summary>Left shoulder.</summary>
        ShoulderLeft,
        /// <summary>Left elbow.</summary>
        ElbowLeft,
        /// <summary>Left wrist.</summary>
        WristLeft,
        /// <summary>Left hand.</summary>
        HandLeft,
        /// <summary>Left hand tip.</summary>
        HandTipLeft,
        /// <summary>Left thumb.</summary>
        ThumbLeft,
        /// <summary>Right clavicle.</summary>
        ClavicleRight,
        /// <summary>Right shoulder.</summary>
        ShoulderRight,
        /// <summary>Right elbow.</summary>
        ElbowRight,
        /// <summary>Right wrist.</summary>
        WristRight,
        /// <summary>Right hand.</summary>
        HandRight,
        /// <summary>Right hand tip.</summary>
        HandTipRight,
        /// <summary>Right thumb.</summary>
        ThumbRight,
        /// <summary>Left hip.</summary>
        HipLeft,
        /// <summary>Left knee.</summary>
        KneeLeft,
        /// <summary>Left ankle.</summary>
        AnkleLeft,
        /// <summary>Left foot.</summary>
        FootLeft,
        /// <summary>Right hip.</summary>
        HipRight,
        /// <summary>Right knee.</summary>
        KneeRight,
        /// <summary>Right ankle.</summary>
        AnkleRight,
        /// <summary>Right foot.</summary>
        FootRight,
        /// <summary>Head.</summary>
        Head,
        /// <summary>Nose.</summary>
        Nose,
        /// <summary>Left eye.</summary>
        EyeLeft,
        /// <summary>Left ear.</summary>
        EarLeft,
        /// <summary>Right eye.</summary>
        EyeRight,
        /// <summary>Right ear.</summary>
        EarRight,
        /// <summary>The number of joints.</summary>
        Count
    }

    /// <summary>
    /// How sure the tracker is of a joint.
    /// </summary>
    public enum JointConfidenceLevel
    {
        /// <summary>Out of range.</summary>
        None,
        /// <summary>Not observed, predicted.</summary>
        Low,
        /// <summary>Observed.</summary>
        Medium,
        /// <summary>Observed with high confidence.</summary>
        High,
        /// <summary>The number of levels.</summary>
        Count
    }

    /// <summary>
    /// Where the tracker's network runs.
    /// </summary>
    public enum TrackerProcessingMode
    {
        /// <summary>The default GPU mode.</summary>
        Gpu,
        /// <summary>The CPU.</summary>
        Cpu,
        /// <summary>CUDA.</summary>
        Cuda,
        /// <summary>TensorRT.</summary>
        TensorRT,
        /// <summary>DirectML.</summary>
        DirectML
    }

    /// <summary>
    /// How the sensor is mounted.
    /// </summary>
    public enum SensorOrientation
    {
        /// <summary>Upright.</summary>
        Default,
        /// <summary>Turned 90 degrees clockwise.</summary>
        Clockwise90,
        /// <summary>Turned 90 degrees counter-clockwise.</summary>
        CounterClockwise90,
        /// <summary>Upside down.</summary>
        Flip180
    }

    /// <summary>
    /// A joint of a skeleton.
    /// </summary>
    public struct Joint
    {
        /// <summary>The position in millimetres.</summary>
        public Vector3 Position { get; set; }

        /// <summary>The orientation.</summary>
        public Quaternion Quaternion { get; set; }

        /// <summary>The confidence.</summary>
        public JointConfidenceLevel ConfidenceLevel { get; set; }
    }

    /// <summary>
    /// The joints of a body.
    /// </summary>
    public struct Skeleton
    {
        private readonly Joint[] _joints;

        internal Skeleton(Joint[] joints)
        {
            _joints = joints;
        }

        /// <summary>
        /// Gets the specified joint.
        /// </summary>
        public Joint GetJoint(JointId jointId)
        {
            return _joints[(int)jointId];
        }
    }

    /// <summary>
    /// The tracker's settings.
    /// </summary>
    public struct TrackerConfiguration
    {
        /// <summary>Where the network runs.</summary>
        public TrackerProcessingMode ProcessingMode;

        /// <summary>How the sensor is mounted.</summary>
        public SensorOrientation SensorOrientation;

        /// <summary>The GPU to use.</summary>
        public int GpuDeviceId;

        /// <summary>The network model file.</summary>
        public string ModelPath;
    }

    /// <summary>
    /// Tracks the bodies in the captures it is given.
    /// </summary>
    public class Tracker : IDisposable
    {
        private readonly Queue<Frame> _results = new Queue<Frame>();
        private readonly Calibration _calibration;

        private Tracker(Calibration calibration)
        {
            _calibration = calibration;
        }

        /// <summary>
        /// Creates a tracker for the specified calibration.
        /// </summary>
        public static Tracker Create(Calibration calibration, TrackerConfiguration configuration)
        {
            return new Tracker(calibration);
        }

        /// <summary>
        /// Gives the tracker a capture.
        /// </summary>
        public void EnqueueCapture(Capture capture)
        {
            int width = _calibration.DepthCameraCalibration.ResolutionWidth;
            int height = _calibration.DepthCameraCalibration.ResolutionHeight;
            byte[] map = capture.BodyIndexMap ?? Enumerable.Repeat((byte)255, width * height).ToArray();

            _results.Enqueue(new Frame(capture, capture.Bodies, new Image(ImageFormat.Custom8, width, height, width, map)));
        }

        /// <summary>
        /// Takes the oldest result; null, or a TimeoutException, when there is none.
        /// </summary>
        public Frame PopResult(TimeSpan timeout, bool throwOnTimeout = true)
        {
            if (_results.Count > 0)
            {
                return _results.Dequeue();
            }

            return throwOnTimeout ? throw new TimeoutException() : (Frame)null;
        }

        /// <summary>
        /// Sets the temporal smoothing; the stand-in finds no bodies, so it has nothing to smooth.
        /// </summary>
        public void SetTemporalSmooting(float smoothingFactor)
        {
        }

        /// <summary>
        /// Stops tracking; pending results are dropped.
        /// </summary>
        public void Shutdown()
        {
            _results.Clear();
        }

        /// <summary>
        /// Releases the tracker.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A tracking result.
    /// </summary>
    public class Frame : IDisposable
    {
        private readonly List<(uint Id, Joint[] Joints)> _bodies;

        internal Frame(Capture capture, List<(uint Id, Joint[] Joints)> bodies, Image bodyIndexMap)
        {
            Capture = capture;
            _bodies = bodies;
            BodyIndexMap = bodyIndexMap;
        }

        /// <summary>The capture the bodies were found in.</summary>
        public Capture Capture { get; }

        /// <summary>The number of bodies.</summary>
        public uint NumberOfBodies => (uint)_bodies.Count;

        /// <summary>The body index map: a byte per depth pixel, 255 for background.</summary>
        public Image BodyIndexMap { get; }

        /// <summary>
        /// Gets the skeleton of the body at the specified index.
        /// </summary>
        public Skeleton GetBodySkeleton(uint index)
        {
            return new Skeleton(_bodies[(int)index].Joints);
        }

        /// <summary>
        /// Gets the ID of the body at the specified index.
        /// </summary>
        public uint GetBodyId(uint index)
        {
            return _bodies[(int)index].Id;
        }

        /// <summary>
        /// Releases the result.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
