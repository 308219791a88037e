/*
 * Wraps one SDK IMU sample as this library's frame type, converting the accelerometer and
 * gyroscope readings and their timestamps into IMU objects; it can also deep-copy an existing
 * frame. FloorFrameSource.Create reads the Accelerometer of this frame to find gravity.
 */
using Microsoft.Azure.Kinect.Sensor;

namespace LightBuzz.Kinect4Azure
{
    /// <summary>
    /// Represents an IMU frame.
    /// </summary>
    public class IMUFrameSource
    {
        /// <summary>
        /// Gets the sensor's temperature in Celsius.
        /// </summary>
        public float Temperature { get; internal set; }

        /// <summary>
        /// Gets the accelerometer IMU sample.
        /// </summary>
        public IMU Accelerometer { get; internal set; }

        /// <summary>
        /// Gets the gyroscope IMU sample.
        /// </summary>
        public IMU Gyroscope { get; internal set; }

        internal static IMUFrameSource Create(IMUFrameSource other)
        {
            if (other == null) return null;

            // Each IMU is copied through its copy constructor, so a null Accelerometer or
            // Gyroscope in the source becomes an empty IMU, not null.
            return new IMUFrameSource
            {
                Temperature = other.Temperature,
                Accelerometer = new IMU(other.Accelerometer),
                Gyroscope = new IMU(other.Gyroscope)
            };
        }

        internal static IMUFrameSource Create(ImuSample sample, bool enableIMU, bool enableFloorTracking)
        {
            if (sample == null) return null;
            // A frame is still built when only floor tracking is on, because
            // FloorFrameSource.Create returns null without an IMU frame and needs its
            // accelerometer sample for the gravity direction.
            if (!enableIMU && !enableFloorTracking) return null;

            return new IMUFrameSource
            {
                Temperature = sample.Temperature,

                Accelerometer = new IMU
                {
                    Timestamp = sample.AccelerometerTimestamp,
                    Sample = new Vector3D(sample.AccelerometerSample.X, sample.AccelerometerSample.Y, sample.AccelerometerSample.Z)
                },

                Gyroscope = new IMU
                {
                    Timestamp = sample.GyroTimestamp,
                    Sample = new Vector3D(sample.GyroSample.X, sample.GyroSample.Y, sample.GyroSample.Z)
                }
            };
        }
    }
}
