using System;

namespace LightBuzz.Kinect4Azure
{
	/// <summary>
	/// Provides data for the <see cref="KinectSensor.FrameArrived"/> event.
	/// </summary>
	public class FrameEventArgs : EventArgs
	{
		/// <summary>
		/// The updated frame object.
		/// </summary>
		public Frame Frame { get; set; }
	}
}
