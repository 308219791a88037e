// Stand-in for the camera SDK's captures and images (Microsoft.Azure.Kinect.Sensor), held in
// managed memory.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Azure.Kinect.Sensor
{
    /// <summary>
    /// The images taken at one moment.
    /// </summary>
    public class Capture : IDisposable
    {
        /// <summary>The color image.</summary>
        public Image Color { get; set; }

        /// <summary>The depth image.</summary>
        public Image Depth { get; set; }

        /// <summary>The bodies in view when the capture was taken, for the stand-in tracker.</summary>
        internal List<(uint Id, BodyTracking.Joint[] Joints)> Bodies { get; set; }

        /// <summary>The body index map when the capture was taken, for the stand-in tracker.</summary>
        internal byte[] BodyIndexMap { get; set; }

        /// <summary>
        /// Releases the capture. Its images are managed memory, which the collector frees once
        /// nothing holds them, so an image handed on stays valid.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// An image.
    /// </summary>
    public class Image : IDisposable
    {
        private readonly byte[] _buffer;

        /// <summary>
        /// Initializes an image over the specified bytes.
        /// </summary>
        public Image(ImageFormat format, int widthPixels, int heightPixels, int strideBytes, byte[] buffer)
        {
            Format = format;
            WidthPixels = widthPixels;
            HeightPixels = heightPixels;
            StrideBytes = strideBytes;
            _buffer = buffer;
        }

        /// <summary>The format.</summary>
        public ImageFormat Format { get; }

        /// <summary>The width in pixels.</summary>
        public int WidthPixels { get; }

        /// <summary>The height in pixels.</summary>
        public int HeightPixels { get; }

        /// <summary>The bytes a row; 0 for compressed formats.</summary>
        public int StrideBytes { get; }

        /// <summary>The image bytes.</summary>
        public Memory<byte> Memory => _buffer;

        /// <summary>
        /// Gets the pixels as values of the specified type.
        /// </summary>
        public Memory<T> GetPixels<T>() where T : unmanaged
        {
            return MemoryMarshal.Cast<byte, T>(_buffer).ToArray();
        }

        /// <summary>
        /// Releases the image; its bytes are managed memory.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A BGRA pixel.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BGRA
    {
        /// <summary>Blue.</summary>
        public byte B;
        /// <summary>Green.</summary>
        public byte G;
        /// <summary>Red.</summary>
        public byte R;
        /// <summary>Alpha.</summary>
        public byte A;
    }

    /// <summary>
    /// A point of three 16-bit values.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Short3
    {
        /// <summary>X.</summary>
        public short X;
        /// <summary>Y.</summary>
        public short Y;
        /// <summary>Z.</summary>
        public short Z;
    }
}
