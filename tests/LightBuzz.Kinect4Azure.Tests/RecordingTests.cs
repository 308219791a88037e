/*
 * Runs the record-and-play path end to end. A connected device feeds frames through a KinectSensor
 * to two VideoRecorders, one of which leaves out color and depth. VideoPlayer then reads the
 * result back. The tests check the files written, the data played back, and how seeking, pausing,
 * speed, looping and stopping move the position. Other tests cover copying frames with
 * Frame.Create, and the messages thrown for missing or malformed recording files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using LightBuzz.Kinect4Azure.Video;
using Microsoft.Azure.Kinect.Sensor;
using Xunit;

namespace LightBuzz.Kinect4Azure.Tests
{
    public class RecordingTests
    {
        static readonly string Folder = Path.Combine(Path.GetTempPath(), "depth-camera-tests", "recording");
        /// <summary>
        /// Both folders sit under the system temp path and are fixed, so each run writes to the
        /// same place.
        /// </summary>
        static readonly string Partial = Path.Combine(Path.GetTempPath(), "depth-camera-tests", "partial");

        /// <summary>
        /// Records seven frames at 5 frames a second from a live sensor, to a full recording and
        /// to one without color and depth.
        /// </summary>
        static List<Frame> Record(List<string> events)
        {
            // The device streams a BGRA color image and one body with ID 4.
            StandInDevice device = Scene.Connect();
            device.Color = Scene.Bgra();
            device.Bodies.Add((4, Scene.Body(-200, 1800)));
            // The 720p BGRA color is why the played-back color later has 1280 × 720 RGB pixels.
            Configuration configuration = new Configuration
            {
                FPS = FramesPerSecond.FPS_5,
                ColorFormat = ColorFormat.BGRA32,
                ColorResolution = ColorResolution.ColorResolution_720P,
                DepthMode = DepthMode.NFOV_2X2Binned,
                EnableIMU = true,
                EnableFloorTracking = true,
                ModelPath = string.Empty
            };
            // The recorder takes its frame sizes from the same Size helpers checked in
            // HelperTests.
            VideoConfiguration video = new VideoConfiguration { Path = Folder, ColorResolution = configuration.ColorResolution.Size(), DepthResolution = configuration.DepthMode.Size() };
            VideoRecorder recorder = new VideoRecorder(video);
            VideoRecorder partial = new VideoRecorder(new VideoConfiguration { Path = Partial, ColorResolution = video.ColorResolution, DepthResolution = video.DepthResolution, RecordColor = false, RecordDepth = false });
            // Completion is awaited for both recorders. Each signals once, so the wait at the end
            // returns only after both have finished writing.
            CountdownEvent both = new CountdownEvent(2);
            recorder.OnRecordingStarted += () => events.Add("started");
            recorder.OnRecordingStopped += () => events.Add("stopped");
            recorder.OnRecordingCompleted += () => { events.Add("completed"); both.Signal(); };
            partial.OnRecordingCompleted += () => both.Signal();

            KinectSensor sensor = KinectSensor.Create(configuration);
            sensor.Open();
            recorder.Start();
            partial.Start();
            List<Frame> frames = new List<Frame>();
            // Every frame reaches both recorders in the same order, so both hold the same
            // timestamps.
            while (frames.Count < 7)
            {
                frames.Add(Scene.Next(sensor));
                recorder.Update(frames[frames.Count - 1]);
                partial.Update(frames[frames.Count - 1]);
            }
            // Order matters: Stop, then wait up to ten seconds for completion, and only then
            // Dispose.
            recorder.Stop();
            partial.Stop();
            sensor.Close();
            Assert.True(both.Wait(10000));
            recorder.Dispose();
            partial.Dispose();
            return frames;
        }

        [Fact]
        public void RecordingPlaysBackAsRecorded()
        {
            List<string> events = new List<string>();
            List<Frame> frames = Record(events);

            Assert.Equal(new[] { "started", "stopped", "completed" }, events);
            long ticks = frames[0].Timestamp.Ticks;
            string[] names = Directory.GetFiles(Folder).Select(Path.GetFileName).ToArray();
            // Seven frames with six files each (color, depth, user, body, IMU, floor), plus the
            // configuration and timestamps files, make 44. Frame files are named by timestamp
            // ticks.
            Assert.Equal(7 * 6 + 2, names.Length);
            Assert.Contains("configuration.configuration", names);
            Assert.Contains("timestamps.timestamps", names);
            Assert.All(new[] { ".color", ".depth", ".user", ".body", ".imu", ".floor" }, extension => Assert.Contains(ticks + extension, names));
            // Without color and depth, the partial recording still writes the user map along with
            // body, floor and IMU.
            Assert.Equal(new[] { ".body", ".floor", ".imu", ".user" }, Directory.GetFiles(Partial, ticks + ".*").Select(Path.GetExtension).OrderBy(e => e));

            VideoPlayer player = new VideoPlayer(Folder);
            Assert.Equal(7, player.FrameCount);
            Assert.Equal(frames[6].Timestamp - frames[0].Timestamp, player.Duration);
            // The player reports 7 here, equal to the frame count, not the 5 frames a second
            // configured.
            Assert.Equal(7, player.FrameRate);

            // Seek is a fraction of the duration. At 1 the position is the full duration, and at
            // 0.5 it lands exactly on frames[4]'s recorded time.
            player.Seek = 1;
            Assert.Equal(player.Duration, player.TimeElapsed);
            player.Seek = 0.5f;
            Assert.Equal(frames[4].Timestamp - frames[0].Timestamp, player.TimeElapsed);
            Frame played = player.Update();
            Frame live = frames[4];
            Assert.Equal(live.Timestamp, played.Timestamp);
            // Depth and user maps must match byte for byte. Bodies, IMU and floor are compared
            // through their exported text.
            Assert.Equal(live.DepthFrameSource.Data, played.DepthFrameSource.Data);
            Assert.Equal(live.UserFrameSource.Data, played.UserFrameSource.Data);
            Assert.Equal(VideoHelper.Export(live.BodyFrameSource.Bodies), VideoHelper.Export(played.BodyFrameSource.Bodies));
            Assert.Equal(VideoHelper.Export(live.IMUFrameSource), VideoHelper.Export(played.IMUFrameSource));
            Assert.Equal(VideoHelper.Export(live.FloorFrameSource), VideoHelper.Export(played.FloorFrameSource));
            byte[] bgra = live.ColorFrameSource.Data;
            byte[] rgb = played.ColorFrameSource.Data;
            Assert.Equal(1280 * 720 * 3, rgb.Length);
            // Color comes back as lossy RGB, 3 bytes a pixel, from 4-byte BGRA. Red (BGRA byte 2
            // against RGB byte 0) and blue (byte 0 against byte 2) must differ by under 4 on
            // average.
            Assert.True(Enumerable.Range(0, 1280 * 720).Average(i => Math.Abs(bgra[i * 4 + 2] - rgb[i * 3]) + Math.Abs(bgra[i * 4] - rgb[i * 3 + 2])) < 4);

            // Paused, the position holds; playing, it advances in recorded time.
            player.IsPaused = true;
            player.Start();
            Thread.Sleep(500);
            // Start rewinds to zero even though the seek had left the position half way, and while
            // paused the position does not move.
            Assert.Equal(TimeSpan.Zero, player.TimeElapsed);
            player.IsPaused = false;
            Thread.Sleep(player.Duration + TimeSpan.FromMilliseconds(500));
            // Half a second after the full duration, the position is held at exactly the duration
            // instead of running past it.
            Assert.Equal(player.Duration, player.TimeElapsed);

            // At a quarter of the speed, a quarter of the frames' time goes by in the same time.
            player.Speed = 0.25f;
            player.Start();
            Thread.Sleep(player.Duration);
            // After a wall-clock span equal to the duration, about a quarter of it has passed. The
            // range of 1 ms to half the duration allows for timing slack.
            Assert.InRange(player.TimeElapsed.TotalMilliseconds, 1, player.Duration.TotalMilliseconds / 2);

            // With Loop the position wraps from the last frame to the first, which shows again.
            player.Speed = 4;
            player.Loop = true;
            double last = 0;
            bool wrapped = false;
            // Polls every 5 ms for up to three seconds. A wrap is a reading of exactly zero right
            // after a positive one.
            for (DateTime end = DateTime.Now.AddSeconds(3); DateTime.Now < end && !wrapped; Thread.Sleep(5))
            {
                double now = player.TimeElapsed.TotalMilliseconds;
                wrapped = now == 0 && last > 0;
                last = now;
            }
            Assert.True(wrapped);

            // Stopped, the position holds.
            player.Stop();
            Assert.False(player.IsPlaying);
            // The 100 ms pause comes before the position is read, and that reading must then hold
            // for half a second.
            Thread.Sleep(100);
            TimeSpan stopped = player.TimeElapsed;
            Thread.Sleep(500);
            Assert.Equal(stopped, player.TimeElapsed);
            player.Dispose();
        }

        [Fact]
        public void CopiesKeepEveryFieldAndColorWithoutPixelsIsLeftOut()
        {
            // An NV12 color frame has no decoded pixels.
            Frame frame = new Frame
            {
                Timestamp = DateTime.Now,
                ColorFrameSource = new ColorFrameSource { Width = 2, Height = 1, Stride = 8, PointCloud = new[] { new BGRA { R = 9 } } },
                DepthFrameSource = new DepthFrameSource { Data = new ushort[2], Width = 2, Height = 1, Stride = 4, PointCloud = new[] { new Short3 { Z = 5 } } },
                UserFrameSource = new UserFrameSource { Data = new byte[2], Width = 2, Height = 1, Stride = 2 }
            };

            Frame copy = Frame.Create(frame);

            // These values match Stride / Width for each source: 8/2, 4/2 and 2/2.
            Assert.Equal((4, 2, 1), (copy.ColorFrameSource.BytesPerPixel, copy.DepthFrameSource.BytesPerPixel, copy.UserFrameSource.BytesPerPixel));
            Assert.Equal(frame.ColorFrameSource.PointCloud, copy.ColorFrameSource.PointCloud);
            Assert.Equal(frame.DepthFrameSource.PointCloud, copy.DepthFrameSource.PointCloud);

            string folder = Path.Combine(Path.GetTempPath(), "depth-camera-tests", "nv12");
            // Only the path is set, and the frame has no color data and no body, IMU or floor
            // sources, so just the depth and user files appear.
            VideoRecorder recorder = new VideoRecorder(new VideoConfiguration { Path = folder });
            ManualResetEventSlim completed = new ManualResetEventSlim();
            recorder.OnRecordingCompleted += completed.Set;
            recorder.Start();
            recorder.Update(frame);
            recorder.Stop();
            Assert.True(completed.Wait(10000));
            recorder.Dispose();
            Assert.Equal(new[] { ".depth", ".user" }, Directory.GetFiles(folder, frame.Timestamp.Ticks + ".*").Select(Path.GetExtension).OrderBy(e => e));
        }

        [Fact]
        public void BrokenRecordingsThrowTheirMessages()
        {
            string folder = Path.Combine(Path.GetTempPath(), "depth-camera-tests", "broken");
            Directory.CreateDirectory(folder);
            // The folder exists but has no configuration file, which separates the invalid-file
            // error from the missing-folder one.
            File.Delete(Path.Combine(folder, "configuration.configuration"));
            string nl = Environment.NewLine;
            byte[] jpeg = Jpeg.Encode(new byte[16 * 8 * 3], 16, 8);

            Assert.Equal("Video folder does not exist!", Assert.Throws<Exception>(() => new VideoPlayer(folder + "-missing")).Message);
            Assert.Equal("Invalid video configuration file!", Assert.Throws<Exception>(() => new VideoPlayer(folder)).Message);
            // Three lines are not enough for a configuration.
            Assert.Equal("Invalid video configuration file!", Assert.Throws<Exception>(() => VideoHelper.ImportConfiguration($"1{nl}2{nl}3{nl}")).Message);
            Assert.Equal("Trying to read invalid color data!", Assert.Throws<Exception>(() => VideoHelper.ImportColorData(new byte[] { 1, 2, 3, 4, 5 }, 16, 8)).Message);
            // A valid 16x8 JPEG is still rejected when read as 8x8.
            Assert.Equal("Trying to read invalid color data!", Assert.Throws<Exception>(() => VideoHelper.ImportColorData(jpeg, 8, 8)).Message);
            Assert.Equal("Trying to read invalid IMU data!", Assert.Throws<Exception>(() => VideoHelper.ImportIMUData(string.Join(nl, Enumerable.Repeat("1", 8)))).Message);
            // Three lines are not enough for floor data, just as eight lines of "1" are rejected
            // as IMU data.
            Assert.Equal("Trying to read invalid floor data!", Assert.Throws<Exception>(() => VideoHelper.ImportFloorData($"1{nl}2{nl}3")).Message);
        }
    }
}
