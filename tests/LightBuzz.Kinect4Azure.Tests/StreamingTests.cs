using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using LightBuzz.Kinect4Azure;
using Microsoft.Azure.Kinect.Sensor;
using Xunit;

namespace LightBuzz.Kinect4Azure.Tests
{
    public class StreamingTests
    {
        /// <summary>
        /// NFOV 2x2 binned depth matches Scene.DepthWidth by DepthHeight. Each call returns a new
        /// object, so a test can change its copy without affecting the others.
        /// </summary>
        static Configuration Small() => new Configuration
        {
            DepthMode = LightBuzz.Kinect4Azure.DepthMode.NFOV_2X2Binned,
            ColorResolution = LightBuzz.Kinect4Azure.ColorResolution.ColorResolution_720P,
            EnableBodyTracking = false
        };

        [Fact]
        public void ConnectFindsNoDeviceOrTheConnectedOnes()
        {
            StandInDevice.Connected.Clear();
            // With the list cleared, the sensor count, GetDefault and Create by index all have to
            // report that no device is present.
            Assert.Equal(0, KinectSensor.Count);
            Assert.Null(KinectSensor.GetDefault());
            Assert.Null(KinectSensor.Create(0));

            StandInDevice kinect = Scene.Connect();
            // A test firmware signature is expected to make the sensor report CameraType.Orbbec,
            // while the default signature of the first device reports Kinect.
            StandInDevice other = new StandInDevice { SerialNum = "999", FirmwareSignature = FirmwareSignature.Test, SyncInJackConnected = true };
            StandInDevice.Connected.Add(other);
            Assert.Equal(2, KinectSensor.Count);

            KinectSensor first = KinectSensor.GetDefault();
            KinectSensor second = KinectSensor.Create(1);
            // GetDefault is expected to hand back a sensor that is already open, without any call
            // to Open.
            Assert.True(first.IsOpen);
            Assert.Equal(("000111222333", CameraType.Kinect, FirmwareSignature.Msft, false), (first.SerialNumber, first.CameraType, first.Version.FirmwareSignature, first.SyncInJackConnected));
            Assert.Equal(("999", CameraType.Orbbec, true, false), (second.SerialNumber, second.CameraType, second.SyncInJackConnected, second.SyncOutJackConnected));
        }

        [Fact]
        public void StreamDeliversEachFrameOnceAndCloses()
        {
            StandInDevice device = Scene.Connect();
            Configuration configuration = Small();
            // These non-default values are checked at 210, as they arrive in the device's
            // DeviceConfiguration.
            configuration.FPS = FramesPerSecond.FPS_15;
            configuration.SyncedImagesOnly = false;
            configuration.WiredSyncMode = WiredSyncMode.Master;

            (KinectSensor sensor, string log) = Scene.Logged(() =>
            {
                KinectSensor kinect = KinectSensor.Create(configuration);
                int arrived = 0;
                // Interlocked keeps the count exact even if the event is raised on a thread other
                // than the test's.
                kinect.FrameArrived += (sender, e) => Interlocked.Increment(ref arrived);
                kinect.Open();
                Frame frame = Scene.Next(kinect);
                // Straight after a frame is taken, Update gives null, so the same frame is never
                // returned twice.
                Assert.Null(kinect.Update());
                Assert.NotSame(frame, Scene.Next(kinect));
                Assert.True(kinect.IsRunning);
                Assert.True(arrived >= 2);
                // A second Open on a running sensor only logs the "already running" warning that
                // is asserted at 207.
                kinect.Open();
                kinect.Close();
                return kinect;
            });

            Assert.False(sensor.IsRunning);
            Assert.False(device.IsOpen);
            Assert.Null(sensor.Update());
            Assert.Contains("Warning: [LIGHTBUZZ] Kinect sensor 0 (000111222333) is already running", log);
            Assert.Contains("Warning: [LIGHTBUZZ] Kinect sensor 0 (000111222333): Body tracking is <b>not</b> enabled", log);
            DeviceConfiguration started = device.Configuration;
            // Small sets no ColorFormat, so the device is expected to start with MJPG color.
            Assert.Equal((FPS.FPS15, ImageFormat.ColorMJPG, Microsoft.Azure.Kinect.Sensor.ColorResolution.R720p, Microsoft.Azure.Kinect.Sensor.DepthMode.NFOV_2x2Binned, false, WiredSyncMode.Master),
                (started.CameraFPS, started.ColorFormat, started.ColorResolution, started.DepthMode, started.SynchronizedImagesOnly, started.WiredSyncMode));

            // A capture that fails in the loop (a color point cloud without a depth image) ends
            // streaming, releases the device and lets Close return.
            StandInDevice broken = Scene.Connect();
            // A BGRA color point cloud with a null depth image makes a capture fail inside the
            // streaming loop.
            broken.Color = Scene.Bgra();
            broken.Depth = null;
            configuration.ColorFormat = LightBuzz.Kinect4Azure.ColorFormat.BGRA32;
            configuration.EnableColorPointCloud = true;
            Scene.Logged(() =>
            {
                KinectSensor failed = KinectSensor.Create(configuration);
                failed.Open();
                // Polls for up to 5 s until the failing loop releases the device.
                Assert.True(SpinWait.SpinUntil(() => !broken.IsOpen, 5000));
                // Close runs on a task, so a hang fails the test after 5 s instead of blocking the
                // run.
                Assert.True(Task.Run(failed.Close).Wait(5000));
                return failed;
            });
        }

        [Fact]
        public void MjpgColorIsDecodedAndHasNoPointCloud()
        {
            byte[] rgb = new byte[1280 * 720 * 3];
            // Each row is 3840 bytes (1280 × 3), so every byte is its channel × 100 plus row / 6.
            // For example, the green byte of row 12 is 100 + 2 = 102.
            for (int i = 0; i < rgb.Length; i++) rgb[i] = (byte)(i % 3 * 100 + i / 3840 / 6);
            Scene.Connect().Color = Jpeg.Encode(rgb, 1280, 720, 90);
            Configuration configuration = Small();
            configuration.EnableColorPointCloud = true;

            (Frame frame, string log) = Scene.Stream(configuration);

            ColorFrameSource color = frame.ColorFrameSource;
            Assert.Equal((1280, 720, UnityEngine.TextureFormat.RGB24), (color.Width, color.Height, color.Format));
            // JPEG at quality 90 is lossy, so only the mean absolute difference is bounded, not
            // exact bytes.
            Assert.True(rgb.Zip(color.Data, (a, b) => Math.Abs(a - b)).Average() < 2);
            Assert.Null(color.PointCloud);
            // A point cloud requested with MJPG color is expected to log this error and leave
            // PointCloud null.
            Assert.Contains("Error: [LIGHTBUZZ] To generate a colored Point Cloud, you should set the ColorFormat option to BGRA32.", log);
        }

        [Fact]
        public void BgraColorIsGivenAsIsWithTheColorSeenAtEachDepthPixel()
        {
            StandInDevice device = Scene.Connect();
            device.Color = Scene.Bgra();
            // A zero depth pixel has no point, so its color entry is expected to be default(BGRA)
            // (see 263).
            device.Depth[0] = 0;
            Configuration configuration = Small();
            configuration.ColorFormat = LightBuzz.Kinect4Azure.ColorFormat.BGRA32;
            configuration.EnableColorPointCloud = true;

            ColorFrameSource color = Scene.Stream(configuration).Frame.ColorFrameSource;

            Assert.Equal(device.Color, color.Data);
            Assert.Equal(UnityEngine.TextureFormat.BGRA32, color.Format);
            Assert.Equal(Scene.DepthWidth * Scene.DepthHeight, color.PointCloud.Length);
            Assert.Equal(default(BGRA), color.PointCloud[0]);
            // The depth camera's centre sees the color camera's centre, column 640 and row 360.
            BGRA centre = color.PointCloud[Scene.DepthHeight / 2 * Scene.DepthWidth + Scene.DepthWidth / 2];
            // Scene.Bgra stores column / 5 in blue and row / 3 in green, so column 640 and row 360
            // give B = 128, G = 120, R = 200.
            Assert.Equal((640 / 5, 360 / 3, 200), (centre.B, centre.G, centre.R));
        }

        [Fact]
        public void DepthPointCloudIsInMillimetresThroughTheIntrinsics()
        {
            StandInDevice device = Scene.Connect();
            // Zero depth is expected to give a default Short3 at that index (see 283).
            device.Depth[5] = 0;
            Configuration configuration = Small();
            configuration.EnableDepthPointCloud = true;
            KinectSensor sensor = KinectSensor.Create(configuration);
            sensor.Open();
            DepthFrameSource depth = Scene.Next(sensor).DepthFrameSource;
            sensor.Close();

            Assert.Equal(device.Depth, depth.Data);
            Assert.Equal((Scene.DepthWidth, Scene.DepthHeight), (depth.Width, depth.Height));
            Assert.Equal(default(Short3), depth.PointCloud[5]);
            // Entries 0 and 1 act as the principal point and entries 2 and 3 as the focal lengths
            // in the pinhole unprojection below.
            float[] k = sensor.CoordinateMapper.Calibration.DepthCameraCalibration.Intrinsics.Parameters;
            // Row 250 lies 106 rows below the centre row, so Scene.Floor puts the floor there at
            // about 1000 × 226 / 106 ≈ 2130 mm. X and Y are then (pixel − principal point) / focal
            // length × z, rounded to short.
            int index = 250 * Scene.DepthWidth + 30;
            float z = device.Depth[index];
            Short3 point = depth.PointCloud[index];
            Assert.Equal(((short)Math.Round((30 - k[0]) / k[2] * z), (short)Math.Round((250 - k[1]) / k[3] * z), (short)z), (point.X, point.Y, point.Z));
        }

        [Fact]
        public void BodiesComeBackInMetresLeftMostFirstWithTheirPixels()
        {
            StandInDevice device = Scene.Connect();
            // ID 7 stands at x = 400 mm and ID 3 at x = −500 mm. The expected order 3, 7 puts the
            // smaller x first.
            device.Bodies.Add((7, Scene.Body(400, 2000)));
            device.Bodies.Add((3, Scene.Body(-500, 2500)));
            // Every third pixel belongs to body 1 and the rest are 255. The user frame has to
            // return this map unchanged.
            device.BodyIndexMap = Enumerable.Range(0, Scene.DepthWidth * Scene.DepthHeight).Select(i => (byte)(i % 3 == 0 ? 1 : 255)).ToArray();
            Configuration configuration = Small();
            // The model file does not exist. The test expects an error in the log, yet frames and
            // bodies still arrive.
            configuration.ModelPath = "missing.onnx";
            configuration.EnableBodyTracking = true;

            KinectSensor sensor = null;
            (Frame frame, string log) = Scene.Logged(() =>
            {
                sensor = KinectSensor.Create(configuration);
                sensor.Open();
                Frame next = Scene.Next(sensor);
                sensor.Close();
                return next;
            });

            Assert.Contains("Error: [LIGHTBUZZ] Kinect sensor 0 (000111222333): Pose model file does not exist.", log);
            Assert.Equal(device.BodyIndexMap, frame.UserFrameSource.Data);
            Assert.Equal(new uint[] { 3, 7 }, frame.BodyFrameSource.Bodies.Select(b => b.ID));
            // Index 1 is ID 7, the body at x = 400 mm and z = 2000 mm.
            Body body = frame.BodyFrameSource.Bodies[1];
            Assert.Equal(32, body.Joints.Count);
            LightBuzz.Kinect4Azure.Joint neck = body.Joints[JointType.Neck];
            // Scene.Body places joint j at (x + j, 300 − 20j, z) with confidence j % 4. The neck
            // is joint 3, so it sits at (403, 240, 2000) mm, which becomes (0.403, 0.24, 2) m. Its
            // confidence of 3 maps to High.
            Assert.Equal((0.403f, 0.24f, 2f, TrackingState.High), (neck.Position.X, neck.Position.Y, neck.Position.Z, neck.TrackingState));
            // The quaternion's X is 0.1 × 3 for the neck.
            Assert.Equal((0.3f, 0.2f, 0.3f, 0.9f), (neck.Orientation.X, neck.Orientation.Y, neck.Orientation.Z, neck.Orientation.W));
            // The pelvis is joint 0, whose confidence of 0 maps to None.
            Assert.Equal(TrackingState.None, body.Joints[JointType.Pelvis].TrackingState);
            Calibration calibration = sensor.CoordinateMapper.Calibration;
            float[] c = calibration.ColorCameraCalibration.Intrinsics.Parameters;
            float[] d = calibration.DepthCameraCalibration.Intrinsics.Parameters;
            // Projection divides millimetres by millimetres, so u = cx + fx × 403 / 2000 and v =
            // cy + fy × 240 / 2000, to two decimals.
            Assert.Equal(c[0] + c[2] * 403 / 2000, neck.PositionColor.X, 2);
            Assert.Equal(c[1] + c[3] * 240 / 2000, neck.PositionColor.Y, 2);
            Assert.Equal(d[0] + d[2] * 403 / 2000, neck.PositionDepth.X, 2);
            Assert.Equal(d[1] + d[3] * 240 / 2000, neck.PositionDepth.Y, 2);
        }

        [Fact]
        public void ImuGivesTheSampleAndItsTilts()
        {
            StandInDevice device = Scene.Connect();
            device.ImuSample = new ImuSample
            {
                Temperature = 30.5f,
                AccelerometerSample = new Vector3(1, 0, 1),
                AccelerometerTimestamp = TimeSpan.FromTicks(1234),
                GyroSample = new Vector3(0.1f, 0.2f, 0.3f),
                GyroTimestamp = TimeSpan.FromTicks(5678)
            };
            Configuration configuration = Small();
            configuration.EnableIMU = true;

            IMUFrameSource imu = Scene.Stream(configuration).Frame.IMUFrameSource;

            Assert.Equal(30.5f, imu.Temperature);
            // The sample and tick timestamps have to pass through unchanged.
            Assert.Equal((1234, 1f, 0f, 1f), (imu.Accelerometer.Timestamp.Ticks, imu.Accelerometer.Sample.X, imu.Accelerometer.Sample.Y, imu.Accelerometer.Sample.Z));
            Assert.Equal((5678, 0.1f, 0.2f, 0.3f), (imu.Gyroscope.Timestamp.Ticks, imu.Gyroscope.Sample.X, imu.Gyroscope.Sample.Y, imu.Gyroscope.Sample.Z));
            // An accelerometer reading of (1, 0, 1) lies halfway between X and Z, which gives 45°
            // pitch and roll and zero yaw.
            Assert.Equal(45, imu.Accelerometer.Pitch(), 3);
            Assert.Equal(0, imu.Accelerometer.Yaw(), 3);
            Assert.Equal(45, imu.Accelerometer.Roll(), 3);
            // With false, the X tilt is expected in radians: π/4 for this sample.
            Assert.Equal(MathF.PI / 4, imu.Accelerometer.Tilt(Axis.X, false), 5);
        }

        [Fact]
        public void FloorIsFoundBelowALevelCamera()
        {
            Scene.Connect();
            Configuration configuration = Small();
            configuration.EnableFloorTracking = true;

            Floor floor = Scene.Stream(configuration).Frame.FloorFrameSource.Floor;

            // Scene.Floor builds a floor 1 m below a level camera, so the height is about 1 and
            // the tilt about 0.
            Assert.Equal(1, floor.Height, 1);
            Assert.Equal(0, floor.Tilt, 1);
            Assert.Equal(FieldOfView.OK, floor.FieldOfView);
            // A point with y = 1 m lies on the floor, which means positive Y points down. The
            // origin's distance equals the height (see 369).
            Assert.Equal(0, floor.Distance(new Vector3D(0.3f, 1, 2)), 1);
            Assert.Equal(floor.Height, floor.Distance(Vector3D.Zero), 3);
        }

        [Fact]
        public void NoFloorIsFoundWithoutOneInView()
        {
            // A flat 2000 mm everywhere has no floor in view, so the field of view is expected to
            // be Limited.
            Scene.Connect().Depth = Enumerable.Repeat((ushort)2000, Scene.DepthWidth * Scene.DepthHeight).ToArray();
            Configuration configuration = Small();
            configuration.EnableFloorTracking = true;

            Floor floor = Scene.Stream(configuration).Frame.FloorFrameSource.Floor;

            Assert.Equal(FieldOfView.Limited, floor.FieldOfView);
        }

        [Fact]
        public void FloorDetectorNeedsRestARotationAndADenseWindow()
        {
            FloorDetector detector = new FloorDetector();
            // A 3×3 identity rotation, given row by row as nine floats.
            float[] identity = { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
            Vector3D rest = new Vector3D(0, -9.81f, 0);
            Random random = new Random(3);
            // A floor 1 m below with 2 cm of noise, and a wall above it.
            var floor = Enumerable.Range(0, 2000).Select(i => new Vector3D(i % 40 * 0.1f, 1 + (float)random.NextDouble() * 0.02f, i / 40 * 0.1f))
                .Concat(Enumerable.Range(0, 100).Select(i => new Vector3D(0, i * 0.01f, 5))).ToList();

            // Gravity of 9.81 with an identity rotation and the full point set must yield a plane.
            Assert.NotEqual(Vector3D.Zero, detector.DetectFloorPlane(floor, rest, 256, identity).normal);
            // A reading with a magnitude of 12 is rejected as not at rest.
            Assert.Equal(Vector3D.Zero, detector.DetectFloorPlane(floor, new Vector3D(0, -12, 0), 256, identity).normal);
            // A four-element rotation is rejected.
            Assert.Equal(Vector3D.Zero, detector.DetectFloorPlane(floor, rest, 256, new float[] { 1, 0, 0, 1 }).normal);
            // Only 200 points is too few, so no plane is found.
            Assert.Equal(Vector3D.Zero, detector.DetectFloorPlane(floor.Take(200).ToList(), rest, 256, identity).normal);
            // The random three-point search gives up on a wall, where no sample is level.
            List<Vector3D> wall = Enumerable.Range(0, 10000).Select(i => new Vector3D((float)random.NextDouble(), (float)random.NextDouble(), 2)).ToList();
            // Runs on a task, so a search that never ends fails after 2 s instead of hanging the
            // run.
            Task<Plane> search = Task.Run(() => detector.Update(wall, 0.01f, 0.5f, 0.5f, 1, Vector3D.Up));
            Assert.True(search.Wait(2000));
            Assert.Equal(Vector3D.Zero, search.Result.normal);
        }

        [Fact]
        public void MapperProjectsThroughTheCalibration()
        {
            Scene.Connect();
            KinectSensor sensor = KinectSensor.Create(Small());
            sensor.Open();
            Scene.Next(sensor);
            sensor.Close();
            CoordinateMapper mapper = sensor.CoordinateMapper;
            float[] c = mapper.Calibration.ColorCameraCalibration.Intrinsics.Parameters;
            float[] d = mapper.Calibration.DepthCameraCalibration.Intrinsics.Parameters;

            // The point (0.5, −0.25, 2) has X/Z = 0.25 and Y/Z = −0.125, hence u = cx + fx/4 and v
            // = cy − fy/8 in both cameras.
            Vector2D color = mapper.MapWorldToColor(new Vector3D(0.5f, -0.25f, 2));
            Vector2D depth = mapper.MapWorldToDepth(new Vector3D(0.5f, -0.25f, 2));

            Assert.Equal((c[0] + c[2] / 4, c[1] - c[3] / 8), (color.X, color.Y));
            Assert.Equal((d[0] + d[2] / 4, d[1] - d[3] / 8), (depth.X, depth.Y));
        }

        [Fact]
        public void ExtrinsicsPicksTheSourceToTargetEntry()
        {
            Calibration calibration = new Calibration
            {
                DeviceExtrinsics = Enumerable.Range(0, 16).Select(i => new Extrinsics { Translation = new float[] { i, 0, 0 } }).ToArray()
            };

            // The entry index is source × 4 + target. Accel (3) to Depth (0) gives 12, and Depth
            // (0) to Color (1) gives 1.
            Assert.Equal(12, calibration.Extrinsics(CalibrationDeviceType.Accel, CalibrationDeviceType.Depth).Translation[0]);
            Assert.Equal(1, calibration.Extrinsics(CalibrationDeviceType.Depth, CalibrationDeviceType.Color).Translation[0]);
        }
    }
}
