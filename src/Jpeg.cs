/*
 * Compresses raw pixel buffers to JPEG and back by pinning managed arrays and passing their
 * addresses to native routines. Encode copies the native result into a new managed array, and
 * Decode writes straight into a buffer it allocates from the given width and height.
 */
using System;
using System.Runtime.InteropServices;

namespace LightBuzz.Kinect4Azure
{
    /// <summary>
    /// JPEG conversion utilities.
    /// </summary>
    public static class Jpeg
    {
        /// <summary>
        /// JPEG compressor.
        /// </summary>
        public static byte[] Encode(byte[] rawData, int width, int height, int quality = 75)
        {
            // Quality is clamped to the range 0 through 100, so 150 becomes 100 and -5 becomes 0.
            if (quality < 0) quality = 0;
            if (quality > 100) quality = 100;

            IntPtr jpegBufferPtr = IntPtr.Zero;
            UInt64 jpegSize = 0;

            unsafe
            {
                // fixed pins rawData so the garbage collector cannot move it while the native
                // compressor reads through the pointer.
                fixed (byte* colorPtr = rawData)
                {
                    NativeMethods.lightbuzz_jpeg_compress((IntPtr)colorPtr, ref jpegBufferPtr, ref jpegSize, width, height, quality);
                }
            }

            // The native call sets jpegBufferPtr and jpegSize by reference, and exactly jpegSize
            // bytes are then copied from that pointer into a managed array.
            byte[] jpegBuffer = new byte[jpegSize];
            Marshal.Copy(jpegBufferPtr, jpegBuffer, 0, jpegBuffer.Length);
            return jpegBuffer;
        }

        /// <summary>
        /// JPEG decompressor.
        /// </summary>
        public static byte[] Decode(byte[] jpeg, int width, int height)
        {
            // The native decoder writes packed RGB, three bytes a pixel, into this buffer.
            byte[] rawData = new byte[width * height * 3];

            unsafe
            {
                fixed (byte* jpegPtr = jpeg)
                fixed (byte* rawPtr = rawData)
                {
                    NativeMethods.lightbuzz_jpeg_decompress((IntPtr)jpegPtr, (IntPtr)rawPtr, (ulong)jpeg.Length);
                }
            }

            return rawData;
        }
    }
}
