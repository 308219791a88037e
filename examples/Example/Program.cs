// Streams a small scene from a stand-in camera through KinectSensor, as an engine script would,
// records a few frames with VideoRecorder and plays them back with VideoPlayer.
using System;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Threading;
using LightBuzz.Kinect4Azure;
using LightBuzz.Kinect4Azure.Video;
using Microsoft.Azure.Kinect.Sensor;
using K4ABT = Microsoft.Azure.Kinect.BodyTracking;

// The scene: a color gradient, a floor 1 m below the level camera up to a wall 4 m away (depth with
// noise of 0.2 % of the distance, as a sensor gives), the accelerometer at rest, and two people.
const int width = 640, height = 576;
// Vertical focal length in pixels from a 65-degree vertical field of view, the same figure
// Device.GetCalibration uses for 640x576 depth; 288 / tan(32.5°) gives about 452.
float fy = height / 2f / MathF.Tan(65f * MathF.PI / 360f);
Random noise = new Random(1);
ushort[] depth = new ushort[width * height];
for (int y = 0; y < height; y++)
{
    // A row d pixels below the centre sees the floor 1000 mm down at 1000 * fy / d. For example,
    // the bottom row (d = 288) gives about 1570 mm. Rows at or above the centre never meet the
    // floor.
    float floor = y > height / 2 ? 1000f * fy / (y - height / 2) : float.MaxValue;
    for (int x = 0; x < width; x++)
    {
        // The wall caps every distance at 4000 mm, including rows just below the centre whose
        // floor distance would be larger.
        float z = Math.Min(floor, 4000f);
        // Box-Muller gives a standard normal value; using 1 - NextDouble keeps the Log argument in
        // (0, 1], so Log never sees 0.
        double gaussian = Math.Sqrt(-2 * Math.Log(1 - noise.NextDouble())) * Math.Cos(2 * Math.PI * noise.NextDouble());
        // The standard deviation is 0.2 % of z, so about 8 mm at the 4000 mm wall. The cast
        // truncates the fraction.
        depth[y * width + x] = (ushort)(z + gaussian * 0.002 * z);
    }
}

// One BGRA byte quartet for each pixel of a 1280x720 image, the size of the 720P resolution
// configured below.
byte[] color = new byte[1280 * 720 * 4];
for (int i = 0; i < color.Length; i += 4)
{
    // Blue grows with the column: column / 5 runs from 0 to 255 across 1280 columns.
    color[i] = (byte)(i / 4 % 1280 / 5);
    // Green grows with the row: row / 3 runs from 0 to 239.
    color[i + 1] = (byte)(i / 4 / 1280 / 3);
    color[i + 2] = 128;
    color[i + 3] = 255;
}

StandInDevice camera = new StandInDevice
{
    SerialNum = "000123456789",
    FirmwareSignature = FirmwareSignature.Msft,
    Color = color,
    Depth = depth,
    ImuSample = new ImuSample
    {
        Temperature = 31.5f,
        AccelerometerSample = new Vector3(0, -9.81f, 0),
        AccelerometerTimestamp = TimeSpan.FromMilliseconds(10),
        GyroSample = new Vector3(0.01f, -0.02f, 0.005f),
        GyroTimestamp = TimeSpan.FromMilliseconds(11)
    }
};
// Two bodies with IDs 7 and 3, placed 500 mm right and 600 mm left.
foreach ((uint id, float x) in new[] { (7u, 500f), (3u, -600f) })
{
    // Joint j sits at x + (j % 4) * 40, 200 - j * 30, 2500 in millimetres, so the pelvis (j = 0)
    // of body 7 is at (500, 200, 2500).
    camera.Bodies.Add((id, Enumerable.Range(0, (int)K4ABT.JointId.Count).Select(j => new K4ABT.Joint
    {
        Position = new Vector3(x + j % 4 * 40, 200 - j * 30, 2500),
        Quaternion = Quaternion.Identity,
        ConfidenceLevel = K4ABT.JointConfidenceLevel.Medium
    }).ToArray()));
}
// Device.GetInstalledCount and Device.Open read StandInDevice.Connected, so the camera must be
// added before the sensor is counted or created.
StandInDevice.Connected.Add(camera);

Configuration configuration = new Configuration
{
    ColorFormat = LightBuzz.Kinect4Azure.ColorFormat.BGRA32,
    ColorResolution = LightBuzz.Kinect4Azure.ColorResolution.ColorResolution_720P,
    EnableIMU = true,
    EnableFloorTracking = true,
    EnableColorPointCloud = true,
    EnableDepthPointCloud = true,
    ModelPath = string.Empty // the stand-in tracker loads no model
};

Console.WriteLine($"Connected devices: {KinectSensor.Count}");
KinectSensor sensor = KinectSensor.Create(configuration);
Console.WriteLine($"Sensor {sensor.SerialNumber}: {sensor.CameraType}, open: {sensor.IsOpen}");
sensor.Open();

string folder = Path.Combine(Path.GetTempPath(), "depth-camera-recording");
VideoRecorder recorder = new VideoRecorder(new VideoConfiguration
{
    Path = folder,
    ColorResolution = configuration.ColorResolution.Size(),
    DepthResolution = configuration.DepthMode.Size()
});
ManualResetEventSlim completed = new ManualResetEventSlim();
recorder.OnRecordingCompleted += completed.Set;
recorder.Start();

// count rises only when a frame arrives, so the loop ends after five real frames, however many
// polls return null.
for (int count = 0; count < 5;)
{
    Frame frame = sensor.Update();
    if (frame == null)
    {
        // Waits a little before polling again instead of spinning.
        Thread.Sleep(5);
        continue;
    }

    count++;
    recorder.Update(frame);
    Print("Live", frame);
}

recorder.Stop();
// Blocks until OnRecordingCompleted fires after Stop, before the recorder is disposed and its
// folder is counted.
completed.Wait();
recorder.Dispose();
sensor.Close();
Console.WriteLine($"Recorded {Directory.GetFiles(folder).Length} files to {folder}");

VideoPlayer player = new VideoPlayer(folder);
Console.WriteLine($"Playing back {player.FrameCount} frames, {player.Duration.TotalMilliseconds:F0} ms");
player.Start();
Print("Played", player.Update());
// Sleeps past the whole recording's duration, so the second Update comes after playback has had
// time to run to its end.
Thread.Sleep((int)player.Duration.TotalMilliseconds + 100);
Print("Played", player.Update());
player.Dispose();

static void Print(string title, Frame frame)
{
    ColorFrameSource color = frame.ColorFrameSource;
    DepthFrameSource depth = frame.DepthFrameSource;
    // Data.Length - Width / 2 is the middle pixel of the last row. For 640x576 that is row 575,
    // column 320. The point count covers only entries with a nonzero alpha byte.
    Console.WriteLine($"{title} frame {frame.Timestamp:HH:mm:ss.fff}: color {color.Width}x{color.Height} {color.Format}, first pixel {color.Data[0]},{color.Data[1]},{color.Data[2]}; "
        + $"depth {depth.Width}x{depth.Height}, bottom centre {depth.Data[depth.Data.Length - depth.Width / 2]} mm; colored points {color.PointCloud?.Count(p => p.A != 0) ?? 0}");
    foreach (Body body in frame.BodyFrameSource.Bodies)
    {
        LightBuzz.Kinect4Azure.Joint pelvis = body.Joints[JointType.Pelvis];
        Console.WriteLine($"  body {body.ID}: pelvis ({pelvis.Position.X:F2}, {pelvis.Position.Y:F2}, {pelvis.Position.Z:F2}) m, color pixel ({pelvis.PositionColor.X:F0}, {pelvis.PositionColor.Y:F0}), {pelvis.TrackingState}");
    }
    // Closest() can return null, and then ?.ID prints an empty ID.
    Console.WriteLine($"  closest body {frame.BodyFrameSource.Bodies.Closest()?.ID}, user map {frame.UserFrameSource.Width}x{frame.UserFrameSource.Height}");
    Floor floor = frame.FloorFrameSource.Floor;
    Console.WriteLine($"  floor: height {floor.Height:F3} m, tilt {floor.Tilt:F2} deg, {floor.FieldOfView}");
    IMUFrameSource imu = frame.IMUFrameSource;
    Console.WriteLine($"  IMU: {imu.Temperature} C, accelerometer ({imu.Accelerometer.Sample.X}, {imu.Accelerometer.Sample.Y}, {imu.Accelerometer.Sample.Z}), gyroscope ({imu.Gyroscope.Sample.X}, {imu.Gyroscope.Sample.Y}, {imu.Gyroscope.Sample.Z}), pitch {imu.Accelerometer.Pitch():F1} deg");
}
