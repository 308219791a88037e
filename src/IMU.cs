using System;

namespace LightBuzz.Kinect4Azure
{
    /// <summary>
    /// Represents an IMU <see cref="Axis"/> type.
    /// </summary>
    public enum Axis
    {
        /// <summary>
        /// The X axis.
        /// </summary>
        X,

        /// <summary>
        /// The Y axis.
        /// </summary>
        Y,

        /// <summary>
        /// The Z axis.
        /// </summary>
        Z
    }

    /// <summary>
    /// Represents an IMU sample.
    /// </summary>
    public class IMU
    {
        /// <summary>
        /// Gets the timestamp of the sample.
        /// </summary>
        public TimeSpan Timestamp { get; internal set; }

        /// <summary>
        /// Gets the raw values of the sample.
        /// </summary>
        public Vector3D Sample { get; internal set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="IMU"/> class.
        /// </summary>
        public IMU() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="IMU"/> class and
        /// copies the data from the specified instance.
        /// </summary>
        /// <param name="other">The instance to copy the data from.</param>
        public IMU(IMU other)
        {
            // A null source leaves the default timestamp and a null Sample.
            if (other == null) return;

            Timestamp = other.Timestamp;
            Sample = other.Sample;
        }

        /// <summary>
        /// Gets the tilt from the specified axis.
        /// </summary>
        /// <param name="axis">The <see cref="Axis"/> to use.</param>
        /// <param name="degrees">True to convert radians to degrees. Default is true.</param>
        /// <returns>The tilt from the specified axis.</returns>
        public float Tilt(Axis axis, bool degrees = true)
        {
            // An undefined Axis value returns 0.
            float tilt = 0;

            switch (axis)
            {
                case Axis.X:
                    // This is the angle between the X component and the plane formed by the other
                    // two axes. For example, a sample of (1,0,1) gives 45 degrees.
                    tilt = (float)Math.Atan2(Sample.X, Math.Sqrt(Sample.Y * Sample.Y + Sample.Z * Sample.Z));
                    break;
                case Axis.Y:
                    tilt = (float)Math.Atan2(Sample.Y, Math.Sqrt(Sample.X * Sample.X + Sample.Z * Sample.Z));
                    break;
                case Axis.Z:
                    tilt = (float)Math.Atan2(Sample.Z, Math.Sqrt(Sample.X * Sample.X + Sample.Y * Sample.Y));
                    break;
            }

            if (degrees)
            {
                // 57.295776 is 180 divided by pi.
                tilt *= 57.295776f; // RadianToDegree
            }

            return tilt;
        }

        /// <summary>
        /// Gets the Sample.X tilt.
        /// </summary>
        /// <param name="degrees">True to convert radians to degrees. Default is true.</param>
        /// <returns>The Sample.X tilt.</returns>
        public float Pitch(bool degrees = true)
        {
            return Tilt(Axis.X, degrees);
        }

        /// <summary>
        /// Gets the Sample.Y tilt.
        /// </summary>
        /// <param name="degrees">True to convert radians to degrees. Default is true.</param>
        /// <returns>The Sample.Y tilt.</returns>
        public float Yaw(bool degrees = true)
        {
            return Tilt(Axis.Y, degrees);
        }

        /// <summary>
        /// Gets the Sample.Z tilt.
        /// </summary>
        /// <param name="degrees">True to convert radians to degrees. Default is true.</param>
        /// <returns>The Sample.Z tilt.</returns>
        public float Roll(bool degrees = true)
        {
            return Tilt(Axis.Z, degrees);
        }
    }
}
