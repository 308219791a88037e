using Microsoft.Azure.Kinect.Sensor;

using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace LightBuzz.Kinect4Azure
{
	/// <summary>
	/// Provides a depth frame data container.
	/// </summary>
	public class DepthFrameSource
	{
		/// <summary>
		/// Gets the raw depth frame data in depth coordinate space.
		/// </summary>
		public ushort[] Data { get; internal set; }

		/// <summary>
		/// Gets the depth frame width.
		/// </summary>
		public int Width { get; internal set; }

		/// <summary>
		/// Gets the depth frame height.
		/// </summary>
		public int Height { get; internal set; }

		/// <summary>
		/// Gets the raw depth frame data in camera space (if enabled).
		/// </summary>
		public Short3[] PointCloud { get; internal set; }

		/// <summary>
		/// Gets the depth frame stride.
		/// </summary>
		public int Stride { get; internal set; }

		/// <summary>
		/// Gets the depth frame's bytes per pixel.
		/// </summary>
		public int BytesPerPixel
		{
			get
			{
				// Depth samples are 16-bit, so width 640 with stride 1280 gives 2.
				return Stride / Width;
			}
		}

		/// <summary>
		/// Creates a <see cref="DepthFrameSource"/> from the specified <paramref name="other"/>.
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		internal static DepthFrameSource Create(DepthFrameSource other)
		{
			if (other == null) return null;

			ushort[] data = new ushort[other.Data.Length];
			Array.Copy(other.Data, data, data.Length);

			return new DepthFrameSource()
			{
				Width = other.Width,
				Height = other.Height,
				Stride = other.Stride,
				Data = data,
				PointCloud = other.PointCloud?.ToArray()
			};
		}

		/// <summary>
		/// Creates a <see cref="DepthFrameSource"/> from the specified <paramref name="image"/>.
		/// </summary>
		/// <param name="image"></param>
		/// <param name="mapper"></param>
		/// <param name="enablePointCloud"></param>
		/// <param name="enableFloorTracking"></param>
		/// <returns></returns>
		internal static DepthFrameSource Create(Image image, CoordinateMapper mapper, bool enablePointCloud, bool enableFloorTracking)
		{
			if (image == null) return null;

			// Each byte pair becomes one 16-bit depth value. ToArray copies, so Data stays valid
			// after the image is disposed.
			ushort[] data = MemoryMarshal.Cast<byte, ushort>(image.Memory.Span)
									   .ToArray();

			Short3[] point_cloud = null;

			// Floor tracking needs the point cloud too, so it is computed when either flag is set.
			// Otherwise PointCloud stays null.
			if (enablePointCloud || enableFloorTracking)
			{
				using (Image pointCloud = mapper.DepthToPointCloud(image))
				{
					// Each Short3 holds one pixel's X, Y and Z as 16-bit values. The transformed
					// image is disposed right after the copy.
					point_cloud = MemoryMarshal.Cast<byte, Short3>(pointCloud.Memory.Span)
												   .ToArray();
				}
			}

			return new DepthFrameSource()
			{
				Data = data,
				Width = image.WidthPixels,
				Height = image.HeightPixels,
				Stride = image.StrideBytes,
				PointCloud = point_cloud
			};
		}
	}
}
