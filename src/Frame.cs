using System;

namespace LightBuzz.Kinect4Azure
{
	/// <summary>
	/// Provides a Kinect for Azure frame data container.
	/// </summary>
	public class Frame
	{
		/// <summary>
		/// Gets the timestamp of the captured frame.
		/// </summary>
		public DateTime Timestamp { get; internal set; }

		/// <summary>
		/// Gets the color frame data.
		/// </summary>
		public ColorFrameSource ColorFrameSource { get; internal set; }

		/// <summary>
		/// Gets the depth frame data.
		/// </summary>
		public DepthFrameSource DepthFrameSource { get; internal set; }

		/// <summary>
		/// Gets the user frame data.
		/// </summary>
		public UserFrameSource UserFrameSource { get; internal set; }

		/// <summary>
		/// Gets the body frame data.
		/// </summary>
		public BodyFrameSource BodyFrameSource { get; internal set; }

		/// <summary>
		/// Gets the floor frame data.
		/// </summary>
		public FloorFrameSource FloorFrameSource { get; internal set; }

		/// <summary>
		/// Gets the IMU sensor frame data (Inertial Measurement Unit).
		/// </summary>
		public IMUFrameSource IMUFrameSource { get; internal set; }

		/// <summary>
		/// Creates a <see cref="Frame"/> from another <paramref name="other"/> instance.
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		internal static Frame Create(Frame other)
		{
			if (other == null) return null;

			// Each source clones itself, and null sources stay null. Timestamp is the DateTime.Now
			// value taken when the frame was built, not a device time, and it is kept so Update's
			// ordering still applies to the copy.
			return new Frame()
			{
				Timestamp = other.Timestamp,
				ColorFrameSource = ColorFrameSource.Create(other.ColorFrameSource),
				DepthFrameSource = DepthFrameSource.Create(other.DepthFrameSource),
				UserFrameSource = UserFrameSource.Create(other.UserFrameSource),
				BodyFrameSource = BodyFrameSource.Create(other.BodyFrameSource),
				IMUFrameSource = IMUFrameSource.Create(other.IMUFrameSource),
				FloorFrameSource = FloorFrameSource.Create(other.FloorFrameSource)
			};
		}
	}
}
