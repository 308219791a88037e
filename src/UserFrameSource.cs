using System;

namespace LightBuzz.Kinect4Azure
{
	/// <summary>
	/// Provides a user frame data container.
	/// </summary>
	public class UserFrameSource
	{
		/// <summary>
		/// The user frame value that corresponds with background.
		/// </summary>
		public const byte Background = 255;

		/// <summary>
		/// Gets the raw user frame data.
		/// </summary>
		public byte[] Data { get; internal set; }

		/// <summary>
		/// Gets the user frame width.
		/// </summary>
		public int Width { get; internal set; }

		/// <summary>
		/// Gets the user frame height.
		/// </summary>
		public int Height { get; internal set; }

		/// <summary>
		/// Gets the user frame stride.
		/// </summary>
		public int Stride { get; internal set; }

		/// <summary>
		/// Gets the user frame's bytes per pixel.
		/// </summary>
		public int BytesPerPixel
		{
			get
			{
				// Mask pixels are one byte each, so width 640 with stride 640 gives 1.
				return Stride / Width;
			}
		}

		/// <summary>
		/// Creates a <see cref="UserFrameSource"/> from the specified <paramref name="other"/>.
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		internal static UserFrameSource Create(UserFrameSource other)
		{
			if (other == null) return null;

			// The mask bytes are copied so the new source shares no buffer with other.
			byte[] data = new byte[other.Data.Length];
			Array.Copy(other.Data, data, data.Length);

			return new UserFrameSource()
			{
				Width = other.Width,
				Height = other.Height,
				Stride = other.Stride,
				Data = data
			};
		}

		/// <summary>
		/// Creates a <see cref="UserFrameSource"/> from the specified <paramref name="frame"/>.
		/// </summary>
		/// <param name="frame"></param>
		/// <returns></returns>
		internal static UserFrameSource Create(Microsoft.Azure.Kinect.BodyTracking.Frame frame)
		{
			if (frame == null) return null;

			// Each byte is 255 (Background) for no body, or else the index of a tracked body in
			// the same frame. ToArray copies, so Data outlives the tracking frame.
			return new UserFrameSource()
			{
				Data = frame.BodyIndexMap.GetPixels<byte>().ToArray(),
				Width = frame.BodyIndexMap.WidthPixels,
				Height = frame.BodyIndexMap.HeightPixels,
				Stride = frame.BodyIndexMap.StrideBytes
			};
		}
	}
}
