/*
 * Builds the floor estimate for a frame. The depth frame's point cloud is thinned and scaled to
 * meters, then passed to a FloorDetector together with the accelerometer sample and the
 * accelerometer-to-depth rotation, and the detected plane's normal and offset become a Floor. One
 * FloorDetector is created lazily and shared by every call through the static field. The copy
 * overload duplicates an existing estimate.
 */
using Microsoft.Azure.Kinect.Sensor;
using System.Collections.Generic;

namespace LightBuzz.Kinect4Azure
{
    /// <summary>
    /// Represents a 3D floor object.
    /// </summary>
    public class FloorFrameSource
    {
        /// <summary>
        /// Gets the floor model.
        /// </summary>
        public Floor Floor { get; internal set; }

        internal static FloorFrameSource Create(FloorFrameSource other)
        {
            // A source whose Floor is null is copied as a Floor of zeros, because the Floor copy
            // constructor skips a null argument.
            if (other == null) return null;

            return new FloorFrameSource
            {
                Floor = new Floor(other.Floor)
            };
        }

        static FloorDetector _floorDetector;

        internal static FloorFrameSource Create(DepthFrameSource depthFrame, IMUFrameSource imuFrame, CoordinateMapper mapper, bool enableFloorTracking)
        {
            if (!enableFloorTracking) return null;
            if (depthFrame == null) return null;
            if (imuFrame == null) return null;

            var pointCloud = depthFrame.PointCloud;
            int width = depthFrame.Width;
            int height = depthFrame.Height;
            IMU accelerometer = imuFrame.Accelerometer;

            List<Vector3D> position = new List<Vector3D>();

            // Takes every fourth column and every fourth row, so a 640 by 576 depth frame yields
            // 160 times 144, or 23040, points. The index y * width + x addresses the row-major
            // point cloud, and dividing by 1000 turns millimeters into meters.
            for (int x = 0; x < width; x += 4)
            {
                for (int y = 0; y < height; y += 4)
                {
                    var index = y * width + x;
                    var point = pointCloud[index];
                    position.Add(new Vector3D(point.X/1000f, point.Y/1000f, point.Z/1000f));
                }
            }

            return Create(position, accelerometer, mapper);
        }

        internal static FloorFrameSource Create(List<Vector3D> pointCloud, IMU imu, CoordinateMapper mapper)
        {
            if (pointCloud == null) return null;
            if (_floorDetector == null)
            {
                _floorDetector = new FloorDetector();
            }

            Vector3D imu_sample = new Vector3D(imu.Sample.X, imu.Sample.Y, imu.Sample.Z);
            float[] rotation = mapper.Calibration.Extrinsics(CalibrationDeviceType.Accel, CalibrationDeviceType.Depth).Rotation;

            // DetectFloorPlane needs more than this many points inside one window of histogram
            // bins before it fits a plane. When no plane is found, Plane.Zero still produces a
            // Floor, with all fields zero, whose Tilt is NaN and whose FieldOfView is Limited.
            int minimum_floor_point_count = 256;
            Plane plane = _floorDetector.DetectFloorPlane(pointCloud, imu_sample, minimum_floor_point_count, rotation);
            return new FloorFrameSource 
            { 
                Floor = new Floor(plane.normal.X, plane.normal.Y, plane.normal.Z, plane.height) 
            };
        }
    }
}
