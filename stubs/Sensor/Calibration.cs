// Stand-in for the camera SDK's calibration and transformation (Microsoft.Azure.Kinect.Sensor):
// pinhole geometry through the calibration's intrinsics and extrinsics, lens distortion left out.
using System;
using System.Numerics;
using System.Runtime.InteropServices;

namespace Microsoft.Azure.Kinect.Sensor
{
    /// <summary>
    /// The geometry of a device's sensors.
    /// </summary>
    public struct Calibration
    {
        /// <summary>The depth camera.</summary>
        public CameraCalibration DepthCameraCalibration;

        /// <summary>The color camera.</summary>
        public CameraCalibration ColorCameraCalibration;

        /// <summary>The transformation from each sensor to each other, indexed source * Num + target.</summary>
        public Extrinsics[] DeviceExtrinsics;

        /// <summary>
        /// Projects a point in millimetres in the source sensor's space to a pixel of the target
        /// camera; null when the point is behind that camera.
        /// </summary>
        public Vector2? TransformTo2D(Vector3 sourcePoint3D, CalibrationDeviceType sourceCamera, CalibrationDeviceType targetCamera)
        {
            Extrinsics extrinsics = DeviceExtrinsics[(int)sourceCamera * (int)CalibrationDeviceType.Num + (int)targetCamera];
            float[] r = extrinsics.Rotation;
            float[] t = extrinsics.Translation;
            Vector3 point = new Vector3(
                r[0] * sourcePoint3D.X + r[1] * sourcePoint3D.Y + r[2] * sourcePoint3D.Z + t[0],
                r[3] * sourcePoint3D.X + r[4] * sourcePoint3D.Y + r[5] * sourcePoint3D.Z + t[1],
                r[6] * sourcePoint3D.X + r[7] * sourcePoint3D.Y + r[8] * sourcePoint3D.Z + t[2]);

            if (point.Z <= 0)
            {
                return null;
            }

            // cx, cy, fx, fy.
            float[] k = (targetCamera == CalibrationDeviceType.Color ? ColorCameraCalibration : DepthCameraCalibration).Intrinsics.Parameters;
            return new Vector2(k[0] + k[2] * point.X / point.Z, k[1] + k[3] * point.Y / point.Z);
        }

        /// <summary>
        /// Creates a transformation over this calibration.
        /// </summary>
        public Transformation CreateTransformation()
        {
            return new Transformation(this);
        }
    }

    /// <summary>
    /// The calibration of one camera.
    /// </summary>
    public struct CameraCalibration
    {
        /// <summary>The intrinsics.</summary>
        public Intrinsics Intrinsics;

        /// <summary>The width in pixels.</summary>
        public int ResolutionWidth;

        /// <summary>The height in pixels.</summary>
        public int ResolutionHeight;
    }

    /// <summary>
    /// A camera's intrinsic parameters.
    /// </summary>
    public struct Intrinsics
    {
        /// <summary>The parameters: cx, cy, fx, fy.</summary>
        public float[] Parameters;
    }

    /// <summary>
    /// The rotation and translation from one sensor to another.
    /// </summary>
    public struct Extrinsics
    {
        /// <summary>Row-major 3x3 rotation.</summary>
        public float[] Rotation;

        /// <summary>Translation in millimetres.</summary>
        public float[] Translation;
    }

    /// <summary>
    /// Transforms images between the cameras of a calibration.
    /// </summary>
    public class Transformation : IDisposable
    {
        private readonly Calibration _calibration;

        /// <summary>
        /// Initializes a transformation over the specified calibration.
        /// </summary>
        public Transformation(Calibration calibration)
        {
            _calibration = calibration;
        }

        /// <summary>
        /// Turns a depth image into a point cloud: X, Y and Z in millimetres for each pixel, 0
        /// where depth is 0.
        /// </summary>
        public Image DepthImageToPointCloud(Image depth)
        {
            Short3[] cloud = new Short3[depth.WidthPixels * depth.HeightPixels];
            ReadOnlySpan<ushort> values = MemoryMarshal.Cast<byte, ushort>(depth.Memory.Span);

            for (int i = 0; i < cloud.Length; i++)
            {
                Vector3 point = Unproject(i % depth.WidthPixels, i / depth.WidthPixels, values[i]);
                cloud[i] = new Short3 { X = (short)Math.Round(point.X), Y = (short)Math.Round(point.Y), Z = (short)Math.Round(point.Z) };
            }

            return new Image(ImageFormat.Custom, depth.WidthPixels, depth.HeightPixels, depth.WidthPixels * 6, MemoryMarshal.AsBytes(cloud.AsSpan()).ToArray());
        }

        /// <summary>
        /// Gives each depth pixel the BGRA color that the color camera sees at its point; 0 where
        /// depth is 0 or the point is outside the color image.
        /// </summary>
        public Image ColorImageToDepthCamera(Image depth, Image color)
        {
            BGRA[] result = new BGRA[depth.WidthPixels * depth.HeightPixels];
            ReadOnlySpan<ushort> values = MemoryMarshal.Cast<byte, ushort>(depth.Memory.Span);
            ReadOnlySpan<BGRA> pixels = MemoryMarshal.Cast<byte, BGRA>(color.Memory.Span);

            for (int i = 0; i < result.Length; i++)
            {
                Vector2? pixel = values[i] == 0 ? null : _calibration.TransformTo2D(Unproject(i % depth.WidthPixels, i / depth.WidthPixels, values[i]), CalibrationDeviceType.Depth, CalibrationDeviceType.Color);
                if (pixel == null) continue;

                int x = (int)Math.Round(pixel.Value.X);
                int y = (int)Math.Round(pixel.Value.Y);

                if (x >= 0 && y >= 0 && x < color.WidthPixels && y < color.HeightPixels)
                {
                    result[i] = pixels[y * color.WidthPixels + x];
                }
            }

            return new Image(ImageFormat.ColorBGRA32, depth.WidthPixels, depth.HeightPixels, depth.WidthPixels * 4, MemoryMarshal.AsBytes(result.AsSpan()).ToArray());
        }

        /// <summary>
        /// Releases the transformation.
        /// </summary>
        public void Dispose()
        {
        }

        private Vector3 Unproject(int x, int y, ushort depth)
        {
            float[] k = _calibration.DepthCameraCalibration.Intrinsics.Parameters;
            return new Vector3((x - k[0]) / k[2] * depth, (y - k[1]) / k[3] * depth, depth);
        }
    }
}
