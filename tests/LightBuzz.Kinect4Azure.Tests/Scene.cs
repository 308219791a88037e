using System;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Threading;
using LightBuzz.Kinect4Azure;
using Microsoft.Azure.Kinect.Sensor;
using Xunit;
using K4ABT = Microsoft.Azure.Kinect.BodyTracking;

// The stand-in devices and the console are shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LightBuzz.Kinect4Azure.Tests
{
    /// <summary>
    /// Builds what a stand-in camera sees, and runs a sensor on it.
    /// </summary>
    static class Scene
    {
        /// <summary>The size of the NFOV 2x2 binned depth image.</summary>
        public const int DepthWidth = 320, DepthHeight = 288;

        /// <summary>
        /// Connects a single stand-in camera in place of any others.
        /// </summary>
        public static StandInDevice Connect()
        {
            StandInDevice.Connected.Clear();
            StandInDevice device = new StandInDevice
            {
                SerialNum = "000111222333",
                Depth = Floor(),
                ImuSample = new ImuSample { AccelerometerSample = new Vector3(0, -9.81f, 0) }
            };
            StandInDevice.Connected.Add(device);
            return device;
        }

        /// <summary>
        /// A floor 1 m below the level camera up to a wall 4 m away, with Gaussian depth noise of
        /// 0.2 % of the distance.
        /// </summary>
        public static ushort[] Floor()
        {
            float fy = DepthHeight / 2f / MathF.Tan(65f * MathF.PI / 360f);
            Random random = new Random(7);
            ushort[] depth = new ushort[DepthWidth * DepthHeight];
            for (int i = 0; i < depth.Length; i++)
            {
                int row = i / DepthWidth - DepthHeight / 2;
                float z = row > 0 ? Math.Min(1000f * fy / row, 4000f) : 4000f;
                double gaussian = Math.Sqrt(-2 * Math.Log(1 - random.NextDouble())) * Math.Cos(2 * Math.PI * random.NextDouble());
                depth[i] = (ushort)(z + gaussian * 0.002 * z);
            }
            return depth;
        }

        /// <summary>
        /// A 720p BGRA image whose blue and green bytes tell the column and row.
        /// </summary>
        public static byte[] Bgra()
        {
            byte[] color = new byte[1280 * 720 * 4];
            for (int i = 0; i < color.Length; i += 4)
            {
                color[i] = (byte)(i / 4 % 1280 / 5);
                color[i + 1] = (byte)(i / 4 / 1280 / 3);
                color[i + 2] = 200;
                color[i + 3] = 255;
            }
            return color;
        }

        /// <summary>
        /// A body standing at the specified position in millimetres: each joint a little higher
        /// than the one before.
        /// </summary>
        public static K4ABT.Joint[] Body(float x, float z)
        {
            return Enumerable.Range(0, (int)K4ABT.JointId.Count).Select(j => new K4ABT.Joint
            {
                Position = new Vector3(x + j, 300 - 20 * j, z),
                Quaternion = new Quaternion(0.1f * j, 0.2f, 0.3f, 0.9f),
                ConfidenceLevel = (K4ABT.JointConfidenceLevel)(j % 4)
            }).ToArray();
        }

        /// <summary>
        /// Waits for the sensor's next frame.
        /// </summary>
        public static Frame Next(KinectSensor sensor)
        {
            for (DateTime end = DateTime.Now.AddSeconds(20); DateTime.Now < end; Thread.Sleep(2))
            {
                Frame frame = sensor.Update();
                if (frame != null) return frame;
            }
            throw new TimeoutException("No frame came.");
        }

        /// <summary>
        /// Streams with the specified configuration and returns the first frame and what was logged.
        /// </summary>
        public static (Frame Frame, string Log) Stream(Configuration configuration)
        {
            return Logged(() =>
            {
                KinectSensor sensor = KinectSensor.Create(configuration);
                sensor.Open();
                Frame frame = Next(sensor);
                sensor.Close();
                return frame;
            });
        }

        /// <summary>
        /// Runs the action with the console captured.
        /// </summary>
        public static (T Result, string Log) Logged<T>(Func<T> action)
        {
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try
            {
                return (action(), log.ToString());
            }
            finally
            {
                Console.SetOut(console);
            }
        }
    }
}
