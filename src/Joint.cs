namespace LightBuzz.Kinect4Azure
{
	/// <summary>
	/// Provides a Kinect for Azure body joint data container, that consists of joint position and tracking state information.
	/// </summary>
	public class Joint
	{
		/// <summary>
		/// The joint's type.
		/// </summary>
		public JointType JointType { get; internal set; }

		/// <summary>
		/// The joint's tracking state.
		/// </summary>
		public TrackingState TrackingState { get; internal set; }

		/// <summary>
		/// The joint's 3D position.
		/// </summary>
		public Vector3D Position { get; internal set; }

		/// <summary>
		/// The joint's 3D orientation (Quaternion).
		/// </summary>
		public Vector4D Orientation { get; internal set; }

		/// <summary>
		/// The joint's 2D position that corresponds to the color image.
		/// </summary>
		public Vector2D PositionColor { get; internal set; }

		/// <summary>
		/// The joint's 2D position that corresponds to the depth image.
		/// </summary>
		public Vector2D PositionDepth { get; internal set; }
	}
}
