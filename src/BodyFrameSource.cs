using Microsoft.Azure.Kinect.BodyTracking;

using System.Collections.Generic;
using System;

namespace LightBuzz.Kinect4Azure
{
	/// <summary>
	/// Provides a body frame data container.
	/// </summary>
	public class BodyFrameSource
	{
		/// <summary>
		/// The detected bodies.
		/// </summary>
		public List<Body> Bodies { get; internal set; }

		/// <summary>
		/// Creates a <see cref="BodyFrameSource"/> from the specified <paramref name="other"/>.
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		internal static BodyFrameSource Create(BodyFrameSource other)
		{
			// Only the list is new; the Body objects in it are shared with other. A null other
			// gives null.
			if (other == null) return null;

			return new BodyFrameSource()
			{
				Bodies = new List<Body>(other.Bodies)
			};
		}

		/// <summary>
		/// Creates a <see cref="BodyFrameSource"/> from the specified <paramref name="frame"/>.
		/// </summary>
		/// <param name="frame"></param>
		/// <param name="mapper"></param>
		/// <returns></returns>
		internal static BodyFrameSource Create(Microsoft.Azure.Kinect.BodyTracking.Frame frame, CoordinateMapper mapper)
		{
			if (frame == null) return null;

			List<Body> bodies = new List<Body>();

			// Bodies are built in the tracker's order and then reordered by the sort below.
			for (uint i = 0; i < frame.NumberOfBodies; i++)
			{
				Skeleton frame_skeleton = frame.GetBodySkeleton(i);

				Body body = new Body();

				body.ID = frame.GetBodyId(i);

				foreach (JointId joint_id in Enum.GetValues(typeof(JointId)))
				{
					// JointId.Count is the number of joints, not a joint, so it is skipped.
					if (joint_id == JointId.Count) continue;

					Microsoft.Azure.Kinect.BodyTracking.Joint frame_joint = frame_skeleton.GetJoint(joint_id);

					JointType type = joint_id.ToLightBuzzJoint();
					TrackingState tracking_state = frame_joint.ConfidenceLevel.ToLightBuzzTrackingState();
					// Joint positions arrive in millimetres and are stored in metres, e.g. X =
					// 1500 becomes 1.5.
					Vector3D position = new Vector3D(frame_joint.Position.X, frame_joint.Position.Y, frame_joint.Position.Z) / 1000f;
					Vector4D rotation = new Vector4D(frame_joint.Quaternion.X, frame_joint.Quaternion.Y, frame_joint.Quaternion.Z, frame_joint.Quaternion.W);

					// The color and depth projections use whatever images the mapper was last
					// updated with, so the caller must update it with this capture first.
					body.Joints.Add(type, new Joint()
					{
						JointType = type,
						TrackingState = tracking_state,
						Position = position,
						Orientation = rotation,
						PositionColor = mapper.MapWorldToColor(position),
						PositionDepth = mapper.MapWorldToDepth(position),
					});
				}

				bodies.Add(body);
			}

			// Sort the bodies so that the body on the left-most is always first.
			bodies.Sort((b1, b2) =>
			{
				// Ascending pelvis X, so every body needs a Pelvis entry or the lookup fails.
				Vector3D pelvis_position = b1.Joints[JointType.Pelvis].Position;

				return pelvis_position.X.CompareTo(b2.Joints[JointType.Pelvis].Position.X);
			});

			return new BodyFrameSource()
			{
				Bodies = bodies
			};
		}
	}
}
