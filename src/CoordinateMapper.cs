using Microsoft.Azure.Kinect.Sensor;

using System.Numerics;

namespace LightBuzz.Kinect4Azure
{
    /// <summary>
    /// Maps points and images between the depth and color cameras through the device calibration.
    /// </summary>
    public class CoordinateMapper
    {
        private readonly Transformation _transformation;
        private Image _color;
        private Image _depth;

        /// <summary>
        /// Gets the calibration the mapper uses.
        /// </summary>
        public Calibration Calibration { get; }

        internal CoordinateMapper(Calibration calibration)
        {
            Calibration = calibration;
            _transformation = calibration.CreateTransformation();
        }

        /// <summary>
        /// Keeps the color and depth images of the current capture.
        /// </summary>
        internal void Update(Image color, Image depth)
        {
            _color = color;
            _depth = depth;
        }

        /// <summary>
        /// Gets the current color image in the depth camera's geometry.
        /// </summary>
        internal Image ColorToDepthImage()
        {
            return _transformation.ColorImageToDepthCamera(_depth, _color);
        }

        /// <summary>
        /// Gets the point cloud of the specified depth image.
        /// </summary>
        internal Image DepthToPointCloud(Image depth)
        {
            return _transformation.DepthImageToPointCloud(depth);
        }

        /// <summary>
        /// Maps a point in metres, in the depth camera's space, to its color image pixel.
        /// </summary>
        public Vector2D MapWorldToColor(Vector3D position)
        {
            return Map(position, CalibrationDeviceType.Color);
        }

        /// <summary>
        /// Maps a point in metres, in the depth camera's space, to its depth image pixel.
        /// </summary>
        public Vector2D MapWorldToDepth(Vector3D position)
        {
            return Map(position, CalibrationDeviceType.Depth);
        }

        /// <summary>
        /// Frees the transformation.
        /// </summary>
        internal void Release()
        {
            _transformation.Dispose();
        }

        private Vector2D Map(Vector3D position, CalibrationDeviceType target)
        {
            // The calibration works in millimetres. A point behind the camera maps to (0, 0).
            Vector2? pixel = Calibration.TransformTo2D(new Vector3(position.X, position.Y, position.Z) * 1000f, CalibrationDeviceType.Depth, target);

            return new Vector2D { X = pixel?.X ?? 0, Y = pixel?.Y ?? 0 };
        }
    }
}
