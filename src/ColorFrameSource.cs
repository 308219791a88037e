using Microsoft.Azure.Kinect.Sensor;

using System.Linq;

using UnityEngine;

namespace LightBuzz.Kinect4Azure
{
	/// <summary>
	/// Provides a RGB color frame data container.
	/// </summary>
	public class ColorFrameSource
	{
		/// <summary>
		/// Gets the raw color frame data.
		/// </summary>
		public byte[] Data { get; internal set; }

		/// <summary>
		/// Gets the color frame width.
		/// </summary>
		public int Width { get; internal set; }

		/// <summary>
		/// Gets the color frame height.
		/// </summary>
		public int Height { get; internal set; }

		/// <summary>
		/// Gets the color frame stride.
		/// </summary>
		public int Stride { get; internal set; }

		/// <summary>
		/// Gets the color frame's BGRA bytes per pixel.
		/// </summary>
		public int BytesPerPixel
		{
			get
			{
				// Stride is bytes per row, so this is bytes per pixel only when rows carry no
				// padding, e.g. width 1280 and stride 5120 give 4. A Width of 0 throws
				// DivideByZeroException.
				return Stride / Width;
			}
		}

		/// <summary>
		/// The colored depth point cloud.
		/// </summary>
		public BGRA[] PointCloud { get; internal set; }

		/// <summary>
		/// The color format.
		/// </summary>
		public TextureFormat Format { get; internal set; }

		/// <summary>
		/// Creates a <see cref="ColorFrameSource"/> from the specified <paramref name="other"/>.
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		internal static ColorFrameSource Create(ColorFrameSource other)
		{
			if (other == null) return null;

			// The pixel bytes and the point cloud are copied so the new source shares no buffer
			// with other. Data stays null for a format that was not decoded.
			byte[] data = other.Data?.ToArray();

			return new ColorFrameSource()
			{
				Width = other.Width,
				Height = other.Height,
				Stride = other.Stride,
				Format = other.Format,
				Data = data,
				PointCloud = other.PointCloud?.ToArray()
			};
		}

		/// <summary>
		/// Creates a <see cref="ColorFrameSource"/> from the specified <paramref name="image"/>.
		/// </summary>
		/// <param name="image"></param>
		/// <param name="mapper"></param>
		/// <param name="enablePointCloud"></param>
		/// <returns></returns>
		internal static ColorFrameSource Create(Image image, CoordinateMapper mapper, bool enablePointCloud)
		{
			if (image == null) return null;

			byte[] data = null;
			TextureFormat format = TextureFormat.RGB24;

			// MJPG is decoded to packed RGB and BGRA32 is copied as is. Any other format leaves
			// Data null while Format stays RGB24.
			switch (image.Format)
			{
				case ImageFormat.ColorMJPG:
					{
						data = Jpeg.Decode(image.Memory.ToArray(), image.WidthPixels, image.HeightPixels);
						format = TextureFormat.RGB24;

						break;
					}
				case ImageFormat.ColorBGRA32:
					{
						data = image.Memory.ToArray();
						format = TextureFormat.BGRA32;
						
						break;
					}
				default:
					{
						break;
					}
			}

			BGRA[] point_cloud = null;
			if (enablePointCloud)
			{
				if (image.Format == ImageFormat.ColorBGRA32)
				{
					// The colored point cloud needs BGRA pixels and a mapper already updated with
					// this capture's images. The transformed image is disposed once its pixels are
					// copied.
					using (Image coloredPointCloud = mapper.ColorToDepthImage())
					{
						point_cloud = coloredPointCloud.GetPixels<BGRA>().ToArray();
					}
				}
				else
				{
					Logger.Log("To generate a colored Point Cloud, you should set the ColorFormat option to BGRA32.", LogType.Error, "LIGHTBUZZ");
				}
			}

			return new ColorFrameSource()
			{
				Data = data,
				Width = image.WidthPixels,
				Height = image.HeightPixels,
				Stride = image.StrideBytes,
				Format = format,
				PointCloud = point_cloud
			};
		}
	}
}
