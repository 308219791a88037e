#region Using Directives

using System;
using System.Runtime.InteropServices;

#endregion

namespace LightBuzz.Kinect4Azure;

/// <summary>
/// Container for native methods.
/// </summary>
internal static class NativeMethods
{
    #region JPEG

    /// <summary>
    /// Both imports below resolve against this name. It has no extension, so the runtime adds the
    /// platform's suffix when probing; the library loads at the first call, so a missing or renamed
    /// library fails there.
    /// </summary>
    const string DllName = "lightbuzz_k4a";

    /// <summary>
    /// Compresses a given buffer.
    /// </summary>
    /// <param name="source">Input data.</param>
    /// <param name="destination">Destination array.</param>
    /// <param name="size">Number of bytes.</param>
    /// <param name="width">Image width.</param>
    /// <param name="height">Image height.</param>
    /// <param name="quality">Compression quality.</param>
    [DllImport(DllName)]
    internal static extern void lightbuzz_jpeg_compress(IntPtr source, ref IntPtr destination, ref ulong size, int width, int height, int quality);

    /// <summary>
    /// Decompresses a given buffer.
    /// </summary>
    /// <param name="source">Input data.</param>
    /// <param name="destination">Destination array.</param>
    /// <param name="jpegSize">Number of bytes.</param>
    [DllImport(DllName)]
    internal static extern void lightbuzz_jpeg_decompress(IntPtr source, IntPtr destination, ulong jpegSize);

    #endregion
}
