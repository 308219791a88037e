/*
 * Turns recorded sensor data into text or bytes and back again, with each Export paired with an
 * Import that reads the same layout. Text formats put one value per line with AppendLine, and
 * floats use the invariant culture so a decimal point reads back the same under any locale. Color
 * frames are JPEG-encoded and decoded through native calls. ImportColorData checks the JPEG's own
 * header with TryReadJpegSize before decoding, so the decoder only writes into a buffer known to
 * be big enough. Body text has no separators, so its reader depends on a fixed number of lines per
 * body.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Runtime.InteropServices;
using UnityEngine;

namespace LightBuzz.Kinect4Azure.Video
{
    /// <summary>
    /// Provides methods for exporting and importing video data.
    /// </summary>
    public static class VideoHelper
    {
        /// <summary>
        /// Exports the specified video configuration.
        /// </summary>
        /// <param name="configuration">The video configuration to export.</param>
        public static string Export(VideoConfiguration configuration)
        {
            // A null configuration yields an empty string. ImportConfiguration turns that into
            // null rather than a configuration.
            if (configuration == null) return string.Empty;

            // Only the two resolutions are written, four lines in this order: color width, color
            // height, depth width, depth height. Path and the Record flags are not written, so an
            // import leaves them at their defaults.
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(configuration.ColorResolution.Width.ToString());
            sb.AppendLine(configuration.ColorResolution.Height.ToString());
            sb.AppendLine(configuration.DepthResolution.Width.ToString());
            sb.AppendLine(configuration.DepthResolution.Height.ToString());

            return sb.ToString();
        }

        /// <summary>
        /// Imports the specified video configuration data.
        /// The data type must be plain text and have a ".configuration" extension.
        /// </summary>
        /// <param name="data">The video configuration data.</param>
        public static VideoConfiguration ImportConfiguration(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return null;
            }

            // AppendLine ends lines with Environment.NewLine, so splitting on it recovers the
            // values written on the same platform. Empty entries, such as the one after the final
            // newline, are dropped.
            string[] lines = data.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            // Fewer than four lines cannot fill both sizes. Any lines after the fourth are
            // ignored, and a non-integer line makes int.Parse throw.
            if (lines.Length < 4)
            {
                throw new Exception("Invalid video configuration file!");
            }

            VideoConfiguration configuration = new VideoConfiguration
            {
                ColorResolution = new Size(int.Parse(lines[0]), int.Parse(lines[1])),
                DepthResolution = new Size(int.Parse(lines[2]), int.Parse(lines[3]))
            };

            return configuration;
        }

        /// <summary>
        /// Exports the specified timestamps.
        /// </summary>
        /// <param name="timestamps">The timestamps to export.</param>
        public static string Export(IEnumerable<DateTime> timestamps)
        {
            // Each timestamp is written as its Ticks value on its own line, in the order given.
            // ImportTimestamps sorts them on the way back.
            if (timestamps == null) return string.Empty;

            StringBuilder sb = new StringBuilder();

            foreach (DateTime timestamp in timestamps)
            {
                sb.AppendLine(timestamp.Ticks.ToString());
            }

            return sb.ToString();
        }

        /// <summary>
        /// Exports the specified color frame.
        /// </summary>
        /// <param name="source">The color frame to export.</param>
        /// <returns>An encoded JPEG image with the color frame source data.</returns>
        public static unsafe byte[] Export(ColorFrameSource source)
        {
            IntPtr output = IntPtr.Zero;
            ulong size = 0;

            // For other formats the source buffer is passed to the encoder as it is.
            byte[] data = source.Data;
            // Each 4-byte BGRA pixel becomes 3 bytes with blue and red swapped, so the encoder
            // receives RGB. For example, source bytes 4..6 (B, G, R of pixel 1) land at 5, 4, 3 of
            // the new buffer, and byte 7 (alpha) is skipped.
            if (source.Format == TextureFormat.BGRA32)
            {
                // Remove the alpha channel.
                // Fixes a problem with corrupted JPEG images.
                data = new byte[source.Width * source.Height * 3];

                int i = 0;
                int j = 0;

                // i steps by 3 through the output and j by 4 through the input. The loop ends when
                // the output is full, after width × height pixels.
                while (i < data.Length)
                {
                    data[i] = source.Data[j + 2];
                    data[i + 1] = source.Data[j + 1];
                    data[i + 2] = source.Data[j + 0];

                    i += 3;
                    j += 4;
                }
            }
            // The buffer is pinned only while the native call reads it. The encoder reports the
            // compressed bytes through output and size, with quality 75.
            fixed (byte* ptrBuffer = data)
            {
                IntPtr input = (IntPtr)ptrBuffer;
                NativeMethods.lightbuzz_jpeg_compress(input, ref output, ref size, source.Width, source.Height, 75);
            }

            // The native result is copied into a managed array of exactly size bytes, so the
            // caller gets an ordinary byte[].
            byte[] encoded = new byte[size];

            Marshal.Copy(output, encoded, 0, encoded.Length);

            return encoded;
        }

        /// <summary>
        /// Imports the specified color frame data.
        /// </summary>
        /// <param name="jpegData">A JPEG compress image containing color frame data.</param>
        /// <param name="width">The color frame width.</param>
        /// <param name="height">The color frame height.</param>
        public static unsafe ColorFrameSource ImportColorData(byte[] jpegData, int width, int height)
        {
            // The output buffer is sized from the recorded resolution, 3 bytes per RGB pixel. For
            // 1920×1080 that is 6,220,800 bytes.
            byte[] data = new byte[width * height * 3];

            // The JPEG's own dimensions must fit in that buffer before the decoder may write to
            // it. The long cast keeps width × height × 3 from overflowing int. A smaller image is
            // accepted, and the bytes past it stay zero.
            if (!TryReadJpegSize(jpegData, out int jpegWidth, out int jpegHeight)
                || (long)jpegWidth * jpegHeight * 3 > data.Length)
            {
                throw new Exception("Trying to read invalid color data!");
            }

            // Both arrays stay pinned for the native call, which takes only the input length and
            // writes into output.
            fixed (byte* ptrEncodedData = jpegData)
            {
                fixed (byte* ptrData = data)
                {
                    IntPtr input = (IntPtr)ptrEncodedData;
                    IntPtr output = (IntPtr)ptrData;
                    NativeMethods.lightbuzz_jpeg_decompress(input, output, (ulong)jpegData.Length);
                }
            }

            // The frame reports the caller's width and height, not the JPEG's. Stride is three
            // bytes per pixel to match RGB24.
            ColorFrameSource frame = new ColorFrameSource
            {
                Width = width,
                Height = height,
                Data = data,
                Stride = width * 3,  // RGB8 => 3 bytes/pixel
                Format = TextureFormat.RGB24
            };

            return frame;
        }

        /// <summary>
        /// Walks the JPEG marker segments from the start until it finds a frame header, then reads
        /// height and width from it. It returns false on anything it cannot follow, and the outputs
        /// are then zero.
        /// </summary>
        private static bool TryReadJpegSize(byte[] jpeg, out int width, out int height)
        {
            width = 0;
            height = 0;

            // The data must begin with the two-byte JPEG start-of-image marker.
            if (jpeg == null || jpeg.Length < 4 || jpeg[0] != 0xFF || jpeg[1] != 0xD8) return false;

            int i = 2;
            // Each pass expects i at a 0xFF marker byte. The bound guarantees the two length bytes
            // at i+2 and i+3 can be read.
            while (i + 3 < jpeg.Length)
            {
                if (jpeg[i] != 0xFF) return false;

                byte marker = jpeg[i + 1];
                // A repeated 0xFF is a fill byte, so the parser moves one byte on and reads the
                // marker again.
                if (marker == 0xFF) { i++; continue; }
                // These markers stand alone with no length field, so the parser skips only the two
                // marker bytes.
                if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { i += 2; continue; }
                // Reaching end-of-image or start-of-scan means no frame header came first. Entropy
                // data follows a scan and cannot be walked as segments.
                if (marker == 0xD9 || marker == 0xDA) return false;

                // The big-endian segment length counts its own two bytes, so anything below 2 is
                // malformed.
                int length = (jpeg[i + 2] << 8) | jpeg[i + 3];
                if (length < 2) return false;

                // Start-of-frame markers run from C0 to CF, except C4, C8 and CC, which share that
                // range but are not frame headers.
                bool isFrameHeader = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                if (isFrameHeader)
                {
                    // The frame header holds a precision byte at i+4, then a 16-bit height and a
                    // 16-bit width. For example, FF C0 00 11 08 04 38 07 80 gives a height of
                    // 0x0438 = 1080 and a width of 0x0780 = 1920.
                    if (i + 8 >= jpeg.Length) return false;

                    height = (jpeg[i + 5] << 8) | jpeg[i + 6];
                    width = (jpeg[i + 7] << 8) | jpeg[i + 8];
                    return true;
                }

                // The next marker starts after the two marker bytes plus the segment length.
                i += 2 + length;
            }

            return false;
        }

        /// <summary>
        /// Exports the specified depth frame.
        /// </summary>
        /// <param name="source">The depth frame to export.</param>
        /// <returns>A collection of bytes representing the depth frame.</returns>
        public static byte[] Export(DepthFrameSource source)
        {
            // Buffer.BlockCopy counts bytes, so each 16-bit depth sample takes two bytes, in the
            // machine's byte order.
            byte[] data = new byte[source.Data.Length * 2];
            Buffer.BlockCopy(source.Data, 0, data, 0, data.Length);

            return data;
        }

        /// <summary>
        /// Exports the specified user frame.
        /// </summary>
        /// <param name="source">The user frame to export.</param>
        /// <returns>A collection of bytes representing the user frame.</returns>
        public static byte[] Export(UserFrameSource source)
        {
            // User data is a byte array, so the byte count equals the element count. The result is
            // a new array, not the source's own.
            byte[] data = new byte[source.Data.Length];
            Buffer.BlockCopy(source.Data, 0, data, 0, data.Length);

            return data;
        }

        /// <summary>
        /// Exports the specified body frames.
        /// </summary>
        /// <param name="bodies">The collection of bodies to export.</param>
        public static string Export(IList<Body> bodies)
        {
            // Body blocks are joined with no separator. ImportBodyData splits them apart by their
            // fixed line count.
            if (bodies == null) return string.Empty;

            StringBuilder sb = new StringBuilder();

            foreach (Body body in bodies)
            {
                sb.Append(Export(body));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Exports the specified IMU frame.
        /// </summary>
        /// <param name="source">The IMU frame to export.</param>
        public static string Export(IMUFrameSource source)
        {
            // Writes nine lines: temperature, then accelerometer ticks and X, Y, Z, then gyroscope
            // ticks and X, Y, Z. This is the order ImportIMUData reads them in.
            if (source == null) return string.Empty;

            StringBuilder sb = new StringBuilder();
            sb.AppendLine(source.Temperature.ToString(CultureInfo.InvariantCulture));

            // Accelerometer
            sb.AppendLine(source.Accelerometer.Timestamp.Ticks.ToString());
            sb.AppendLine(source.Accelerometer.Sample.X.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine(source.Accelerometer.Sample.Y.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine(source.Accelerometer.Sample.Z.ToString(CultureInfo.InvariantCulture));

            // Gyroscope
            sb.AppendLine(source.Gyroscope.Timestamp.Ticks.ToString());
            sb.AppendLine(source.Gyroscope.Sample.X.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine(source.Gyroscope.Sample.Y.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine(source.Gyroscope.Sample.Z.ToString(CultureInfo.InvariantCulture));

            return sb.ToString();
        }

        /// <summary>
        /// Exports the specified floor frame source.
        /// </summary>
        /// <param name="source">The floor frame to export.</param>
        public static string Export(FloorFrameSource source)
        {
            // Writes the four Floor components X, Y, Z, W. ImportFloorData reads them back in that
            // order.
            if (source == null) return string.Empty;

            StringBuilder sb = new StringBuilder();

            sb.AppendLine(source.Floor.X.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine(source.Floor.Y.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine(source.Floor.Z.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine(source.Floor.W.ToString(CultureInfo.InvariantCulture));

            return sb.ToString();
        }

        /// <summary>
        /// Exports the specified body.
        /// </summary>
        /// <param name="body">The body to export.</param>
        public static string Export(Body body)
        {
            // Writes the ID line and then 13 lines per joint: type, tracking state, 3 position, 4
            // orientation, 2 color-space and 2 depth-space coordinates. ImportBodyData assumes a
            // body holds one joint for each JointType value.
            if (body == null) return string.Empty;

            StringBuilder sb = new StringBuilder();

            sb.AppendLine(body.ID.ToString());

            // Joints are written in the dictionary's enumeration order. The reader takes each
            // joint's type from the data, so order does not matter, but the count does.
            foreach (Joint joint in body.Joints.Values)
            {
                sb.AppendLine(((int)joint.JointType).ToString());
                sb.AppendLine(((int)joint.TrackingState).ToString());
                sb.AppendLine(joint.Position.X.ToString(CultureInfo.InvariantCulture));
                sb.AppendLine(joint.Position.Y.ToString(CultureInfo.InvariantCulture));
                sb.AppendLine(joint.Position.Z.ToString(CultureInfo.InvariantCulture));
                sb.AppendLine(joint.Orientation.X.ToString(CultureInfo.InvariantCulture));
                sb.AppendLine(joint.Orientation.Y.ToString(CultureInfo.InvariantCulture));
                sb.AppendLine(joint.Orientation.Z.ToString(CultureInfo.InvariantCulture));
                sb.AppendLine(joint.Orientation.W.ToString(CultureInfo.InvariantCulture));
                sb.AppendLine(joint.PositionColor.X.ToString(CultureInfo.InvariantCulture));
                sb.AppendLine(joint.PositionColor.Y.ToString(CultureInfo.InvariantCulture));
                sb.AppendLine(joint.PositionDepth.X.ToString(CultureInfo.InvariantCulture));
                sb.AppendLine(joint.PositionDepth.Y.ToString(CultureInfo.InvariantCulture));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Imports the specified body frame data.
        /// </summary>
        /// <param name="data">The body frame data.</param>
        public static IList<Body> ImportBodyData(string data)
        {
            List<Body> result = new List<Body>();

            if (string.IsNullOrEmpty(data))
            {
                return result;
            }

            // Empty entries are kept here, so a trailing newline leaves one extra empty line. The
            // integer division below discards it.
            string[] lines = data.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);

            Array values = Enum.GetValues(typeof(JointType));
            int joints = values.Length;
            // Each joint has 13 lines and each body adds 1 ID line. With 32 joint types, step is 1
            // + 416 = 417, and 834 lines (plus a trailing empty one) give 2 bodies.
            int lineCount = joints * 13;
            int step = 1 + lineCount;

            int bodies = lines.Length / step;

            for (int i = 0; i < bodies; i++)
            {
                int index = i * step;
                // Each body starts at i × step. index then advances through exactly step lines.
                Body body = new Body { ID = uint.Parse(lines[index++]) };

                // The loop variable only counts joints. The key comes from the parsed type, so a
                // block from a body with fewer joints shifts every later value.
                foreach (JointType jointType in values)
                {
                    int v = int.Parse(lines[index++]);

                    body.Joints.Add((JointType)v, new Joint
                    {
                        JointType = (JointType)v,
                        TrackingState = (TrackingState)int.Parse(lines[index++]),
                        Position = new Vector3D
                        {
                            X = float.Parse(lines[index++], CultureInfo.InvariantCulture),
                            Y = float.Parse(lines[index++], CultureInfo.InvariantCulture),
                            Z = float.Parse(lines[index++], CultureInfo.InvariantCulture),
                        },
                        Orientation = new Vector4D
                        {
                            X = float.Parse(lines[index++], CultureInfo.InvariantCulture),
                            Y = float.Parse(lines[index++], CultureInfo.InvariantCulture),
                            Z = float.Parse(lines[index++], CultureInfo.InvariantCulture),
                            W = float.Parse(lines[index++], CultureInfo.InvariantCulture),
                        },
                        PositionColor = new Vector2D
                        {
                            X = float.Parse(lines[index++], CultureInfo.InvariantCulture),
                            Y = float.Parse(lines[index++], CultureInfo.InvariantCulture),
                        },
                        PositionDepth = new Vector2D
                        {
                            X = float.Parse(lines[index++], CultureInfo.InvariantCulture),
                            Y = float.Parse(lines[index++], CultureInfo.InvariantCulture),
                        }
                    });
                }

                result.Add(body);
            }

            return result;
        }

        /// <summary>
        /// Imports the specified timestamps, sorted chronologically.
        /// </summary>
        /// <param name="data">The timestamps to import.</param>
        public static IList<DateTime> ImportTimestamps(string data)
        {
            // Calling Split on null data throws. Lines are parsed as ticks and may arrive in any
            // order.
            string[] lines = data.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            List<DateTime> timestamps = new List<DateTime>();

            foreach (string line in lines)
            {
                DateTime timestamp = DateTime.FromBinary(long.Parse(line));

                timestamps.Add(timestamp);
            }

            // Sorting makes index 0 the earliest time, which VideoPlayer's Duration and
            // TimeElapsed rely on.
            timestamps.Sort((a, b) => a.CompareTo(b));

            return timestamps;
        }

        /// <summary>
        /// Imports the specified depth frame data.
        /// </summary>
        /// <param name="data">The depth frame data.</param>
        public static ushort[] ImportDepthData(byte[] data)
        {
            // This reverses Export(DepthFrameSource): two bytes per sample. An odd trailing byte
            // is dropped.
            ushort[] samples = new ushort[data.Length / 2];

            byte[] b = new byte[2];

            for (int i = 0, n = samples.Length; i < n; i++)
            {
                b[0] = data[i * 2];
                b[1] = data[i * 2 + 1];

                // BitConverter uses the machine's byte order, the same order Buffer.BlockCopy
                // wrote in.
                samples[i] = BitConverter.ToUInt16(b, 0);
            }

            return samples;
        }

        /// <summary>
        /// Imports the specified user frame data.
        /// </summary>
        /// <param name="data">The user frame data.</param>
        public static byte[] ImportUserData(byte[] data)
        {
            // The array is returned as it is, with no copy.
            return data;
        }

        /// <summary>
        /// Imports the specified IMU frame data and returns an <see cref="IMUFrameSource"/>.
        /// </summary>
        /// <param name="data">The IMU frame data.</param>
        public static IMUFrameSource ImportIMUData(string data)
        {
            if (string.IsNullOrEmpty(data)) return null;

            string[] lines = data.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            if (lines.Length < 9) throw new Exception("Trying to read invalid IMU data!");

            IMUFrameSource source = new IMUFrameSource
            {
                Temperature = float.Parse(lines[0], CultureInfo.InvariantCulture),
                Accelerometer = new IMU
                {
                    Timestamp = TimeSpan.FromTicks(long.Parse(lines[1])),
                    Sample = new Vector3D(float.Parse(lines[2], CultureInfo.InvariantCulture), float.Parse(lines[3], CultureInfo.InvariantCulture), float.Parse(lines[4], CultureInfo.InvariantCulture)),
                },
                Gyroscope = new IMU
                {
                    Timestamp = TimeSpan.FromTicks(long.Parse(lines[5])),
                    Sample = new Vector3D(float.Parse(lines[6], CultureInfo.InvariantCulture), float.Parse(lines[7], CultureInfo.InvariantCulture), float.Parse(lines[8], CultureInfo.InvariantCulture)),
                }
            };

            return source;
        }

        /// <summary>
        /// Imports the specified floor frame source data and returns a <see cref="FloorFrameSource"/> instance.
        /// </summary>
        /// <param name="data">The floor frame data.</param>
        public static FloorFrameSource ImportFloorData(string data)
        {
            if (string.IsNullOrEmpty(data)) return null;

            string[] lines = data.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            // Four lines are required, and they become the Floor constructor's arguments in the
            // order written.
            if (lines.Length < 4) throw new Exception("Trying to read invalid floor data!");

            FloorFrameSource source = new FloorFrameSource
            {
                Floor = new Floor(float.Parse(lines[0], CultureInfo.InvariantCulture), float.Parse(lines[1], CultureInfo.InvariantCulture), float.Parse(lines[2], CultureInfo.InvariantCulture), float.Parse(lines[3], CultureInfo.InvariantCulture))
            };

            return source;
        }
    }
}
