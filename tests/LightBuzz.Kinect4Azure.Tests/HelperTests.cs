/*
 * Checks the helper methods and settings types apart from any device. It checks which body each
 * picker returns from a list, the defaults, frame sizes, equality and text form of Configuration,
 * and that Jpeg encodes, decodes and clamps its quality argument. The tests share no state, except
 * that the text test briefly changes the thread's current culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Azure.Kinect.BodyTracking;
using Xunit;
using K4A = Microsoft.Azure.Kinect.Sensor;

namespace LightBuzz.Kinect4Azure.Tests
{
    public class HelperTests
    {
        /// <summary>
        /// Puts the left hip at (leftX, z) and the right hip at (rightX, z + 1), so the hip
        /// midpoint is ((leftX + rightX) / 2, z + 0.5). The pelvis goes to (-leftX, 10 - z), where
        /// it would order the three bodies differently: by pelvis depth, body 3 would be closest.
        /// </summary>
        static Body Hips(uint id, float leftX, float rightX, float z)
        {
            Body body = new Body { ID = id };
            body.Joints.Add(JointType.HipLeft, new Joint { Position = new Vector3D(leftX, 0, z) });
            body.Joints.Add(JointType.HipRight, new Joint { Position = new Vector3D(rightX, 0, z + 1) });
            body.Joints.Add(JointType.Pelvis, new Joint { Position = new Vector3D(-leftX, 0, 10 - z) });
            return body;
        }

        [Fact]
        public void BodiesArePickedByTheHipMidpoint()
        {
            // Hip midpoints: 1 at (-0.4, 2.5), 2 at (0.1, 1.5), 3 at (0.9, 3.5).
            List<Body> bodies = new List<Body> { Hips(1, -1, 0.2f, 2), Hips(2, 0.3f, -0.1f, 1), Hips(3, 0.8f, 1, 3) };

            // From the midpoints in the comment above, body 2 has the smallest depth (1.5) and
            // body 3 the largest (3.5). Body 1 has the lowest x (-0.4) and body 3 the highest
            // (0.9). Center expects body 2, whose x of 0.1 is also nearest zero.
            Assert.Equal(new uint[] { 2, 3, 1, 3, 2 }, new[] { bodies.Closest(), bodies.Farthest(), bodies.Left(), bodies.Right(), bodies.Center() }.Select(b => b.ID));
            // Both a null list and an empty list must give null from every picker rather than
            // throw, so the pickers can be called on a null receiver.
            foreach (List<Body> none in new[] { null, new List<Body>() })
            {
                Assert.Null(none.Closest());
                Assert.Null(none.Farthest());
                Assert.Null(none.Left());
                Assert.Null(none.Right());
                Assert.Null(none.Center());
            }
        }

        [Fact]
        public void ConfigurationDefaultsSizesAndEquality()
        {
            Configuration configuration = new Configuration();
            Assert.Equal((0, FramesPerSecond.FPS_30, DepthMode.NFOV_Unbinned, ColorFormat.MJPG, ColorResolution.ColorResolution_1080P, true, K4A.WiredSyncMode.Standalone),
                (configuration.DeviceIndex, configuration.FPS, configuration.DepthMode, configuration.ColorFormat, configuration.ColorResolution, configuration.SyncedImagesOnly, configuration.WiredSyncMode));
            Assert.Equal((false, false, false, false, true, 0.1f, TrackerProcessingMode.DirectML, SensorOrientation.Default, 0, "dnn_model_2_0_lite_op11.onnx", 0),
                (configuration.EnableColorPointCloud, configuration.EnableDepthPointCloud, configuration.EnableFloorTracking, configuration.EnableIMU, configuration.EnableBodyTracking,
                configuration.Smoothing, configuration.ProcessingMode, configuration.SensorOrientation, configuration.GpuDeviceId, configuration.ModelPath, configuration.Timeout));

            // Sizes follow the enum order. Off maps to (0, 0), and passive infrared has the same
            // 1024x1024 as the wide unbinned mode.
            Assert.Equal(new[] { (0, 0), (1280, 720), (1920, 1080), (2560, 1440), (2048, 1536), (3840, 2160), (4096, 3072) },
                Enum.GetValues<ColorResolution>().Select(r => (r.Size().Width, r.Size().Height)));
            Assert.Equal(new[] { (0, 0), (320, 288), (640, 576), (512, 512), (1024, 1024), (1024, 1024) },
                Enum.GetValues<DepthMode>().Select(m => (m.Size().Width, m.Size().Height)));
            // The first value past each enum's last member throws rather than returning a zero
            // size.
            Assert.Throws<ArgumentOutOfRangeException>(() => ((ColorResolution)7).Size());
            Assert.Throws<ArgumentOutOfRangeException>(() => ((DepthMode)6).Size());

            // DeviceIndex, EnableIMU and ModelPath differ from the defaults, yet Equals still
            // holds, so equality leaves them out. A different Timeout breaks it.
            Configuration other = new Configuration { DeviceIndex = 2, EnableIMU = true, ModelPath = "x" };
            Assert.True(configuration.Equals(other));
            Assert.False(configuration.Equals(new Configuration { Timeout = 1 }));
            Assert.False(configuration.Equals(null));
            Assert.Equal(configuration.GetHashCode(), new Configuration { EnableIMU = true }.GetHashCode());
            Assert.Equal(configuration.GetHashCode(), other.GetHashCode());
            // The hash also leaves out both point-cloud flags.
            Assert.Equal(configuration.GetHashCode(), new Configuration { EnableColorPointCloud = true, EnableDepthPointCloud = true }.GetHashCode());

            CultureInfo culture = CultureInfo.CurrentCulture;
            // German formatting writes the smoothing of 0.1 as "0,10", which shows ToString uses
            // the current culture. The finally block restores the culture so that later tests see
            // the old one.
            CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
            try
            {
                Assert.Equal("Device Index: 0, Frame Rate: FPS_30, Depth Mode: NFOV_Unbinned, Color Format: MJPG, Color Resolution: ColorResolution_1080P, Synced Images Only: True, "
                    + "Wired Sync Mode: Standalone, Color Point Cloud Enabled: False, Depth Point Cloud Enabled: False, Smoothing: 0,10, Timeout: 0", configuration.ToString());
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void JpegRoundTripsAndClampsQuality()
        {
            byte[] rgb = new byte[64 * 48 * 3];
            // Each byte is 0, 80 or 160 by channel, plus 3 for each 192-byte row (64 pixels × 3).
            // From row 32 on, a sum above 255 wraps under the byte cast.
            for (int i = 0; i < rgb.Length; i++) rgb[i] = (byte)(i % 3 * 80 + i / 192 * 3);

            byte[] jpeg = Jpeg.Encode(rgb, 64, 48, 95);

            // Every JPEG stream starts with the start-of-image marker FF D8.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpeg.Take(2));
            // At quality 95 the decoded bytes differ from the source by less than 2 on average.
            Assert.True(rgb.Zip(Jpeg.Decode(jpeg, 64, 48), (a, b) => Math.Abs(a - b)).Average() < 2);
            // Quality is clamped: 500 encodes like 100 and -5 like 0, while 0 and 100 still
            // differ.
            Assert.Equal(Jpeg.Encode(rgb, 64, 48, 100), Jpeg.Encode(rgb, 64, 48, 500));
            Assert.Equal(Jpeg.Encode(rgb, 64, 48, 0), Jpeg.Encode(rgb, 64, 48, -5));
            Assert.NotEqual(Jpeg.Encode(rgb, 64, 48, 0), Jpeg.Encode(rgb, 64, 48, 100));
        }
    }
}
