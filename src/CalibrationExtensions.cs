using Microsoft.Azure.Kinect.Sensor;

namespace LightBuzz.Kinect4Azure
{
    /// <summary>
    /// Provides extension methods for the <see cref="Calibration"/> structure.
    /// </summary>
    public static class CalibrationExtensions
    {
        /// <summary>
        /// Gets the calibration extrinsics between the specified source and target devices.
        /// </summary>
        /// <param name="calibration">The <see cref="Calibration"/> structure describing the camera geometry.</param>
        /// <param name="source">The source calibration device type.</param>
        /// <param name="target">The target calibration device type.</param>
        /// <returns>A <see cref="Extrinsics"/> structure containing the coordinate transformation between <paramref name="source"/> and <paramref name="target"/> sensors.</returns>
        public static Extrinsics Extrinsics(this Calibration calibration, CalibrationDeviceType source, CalibrationDeviceType target)
        {
            // The extrinsics table is a flat 4x4 grid indexed by source row and target column, so
            // Accel to Depth reads entry (int)Accel * 4 + (int)Depth. This relies on the device
            // enum values staying in the range 0 to 3.
            return calibration.DeviceExtrinsics[(int)source * 4 + (int)target];
        }
    }
}
