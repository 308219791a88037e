using System;
using System.Collections.Generic;

namespace LightBuzz.Kinect4Azure
{
    /// <summary>
    /// Provides extensions methods for body collections.
    /// </summary>
    public static class BodyExtensions
    {
        /// <summary>
        /// Gets the closest body to the camera.
        /// </summary>
        /// <param name="bodies">A list of bodies.</param>
        /// <returns>The <see cref="Body"/> that is closest to the camera.</returns>
        public static Body Closest(this IList<Body> bodies)
        {
            // The helpers below all rank bodies by the midpoint of the two hips. A null or empty
            // list gives null, and on ties the earliest body wins.
            Body closest = null;

            if (bodies != null && bodies.Count > 0)
            {
                float closestDistance = float.MaxValue;
                int closestIndex = 0;

                for (int i = 0; i < bodies.Count; i++)
                {
                    Vector3D left = bodies[i].Joints[JointType.HipLeft].Position;
                    Vector3D right = bodies[i].Joints[JointType.HipRight].Position;

                    Vector3D centerHip = new Vector3D((left.X + right.X) / 2, (left.Y + right.Y) / 2, (left.Z + right.Z) / 2);

                    // A smaller Z means closer along the camera's depth axis.
                    if (centerHip.Z < closestDistance)
                    {
                        closestDistance = centerHip.Z;
                        closestIndex = i;
                    }
                }

                closest = bodies[closestIndex];
            }

            return closest;
        }

        /// <summary>
        /// Gets the farthest body from the camera.
        /// </summary>
        /// <param name="bodies">A list of bodies.</param>
        /// <returns>The <see cref="Body"/> that is farthest from the camera.</returns>
        public static Body Farthest(this IList<Body> bodies)
        {
            Body farthest = null;

            if (bodies != null && bodies.Count > 0)
            {
                float farthestDistance = float.MinValue;
                int farthestIndex = 0;

                for (int i = 0; i < bodies.Count; i++)
                {
                    Vector3D left = bodies[i].Joints[JointType.HipLeft].Position;
                    Vector3D right = bodies[i].Joints[JointType.HipRight].Position;

                    Vector3D centerHip = new Vector3D((left.X + right.X) / 2, (left.Y + right.Y) / 2, (left.Z + right.Z) / 2);

                    if (centerHip.Z > farthestDistance)
                    {
                        farthestDistance = centerHip.Z;
                        farthestIndex = i;
                    }
                }

                farthest = bodies[farthestIndex];
            }

            return farthest;
        }

        /// <summary>
        /// Gets the left-most body.
        /// </summary>
        /// <param name="bodies">A list of bodies.</param>
        /// <returns>The <see cref="Body"/> that is located at the left.</returns>
        public static Body Left(this IList<Body> bodies)
        {
            Body left = null;

            if (bodies != null && bodies.Count > 0)
            {
                float leftDistance = float.MaxValue;
                int leftIndex = 0;

                for (int i = 0; i < bodies.Count; i++)
                {
                    Vector3D tempLeft = bodies[i].Joints[JointType.HipLeft].Position;
                    Vector3D tempRight = bodies[i].Joints[JointType.HipRight].Position;

                    Vector3D centerHip = new Vector3D((tempLeft.X + tempRight.X) / 2, (tempLeft.Y + tempRight.Y) / 2, (tempLeft.Z + tempRight.Z) / 2);

                    // The most negative X is treated as left in camera space.
                    if (centerHip.X < leftDistance)
                    {
                        leftDistance = centerHip.X;
                        leftIndex = i;
                    }
                }

                left = bodies[leftIndex];
            }

            return left;
        }

        /// <summary>
        /// Gets the right-most body.
        /// </summary>
        /// <param name="bodies">A list of bodies.</param>
        /// <returns>The <see cref="Body"/> that is located at the right.</returns>
        public static Body Right(this IList<Body> bodies)
        {
            Body right = null;

            if (bodies != null && bodies.Count > 0)
            {
                float rightDistance = float.MinValue;
                int rightIndex = 0;

                for (int i = 0; i < bodies.Count; i++)
                {
                    Vector3D tempLeft = bodies[i].Joints[JointType.HipLeft].Position;
                    Vector3D tempRight = bodies[i].Joints[JointType.HipRight].Position;

                    Vector3D centerHip = new Vector3D((tempLeft.X + tempRight.X) / 2, (tempLeft.Y + tempRight.Y) / 2, (tempLeft.Z + tempRight.Z) / 2);

                    if (centerHip.X > rightDistance)
                    {
                        rightDistance = centerHip.X;
                        rightIndex = i;
                    }
                }

                right = bodies[rightIndex];
            }

            return right;
        }

        /// <summary>
        /// Gets the center-most body.
        /// </summary>
        /// <param name="bodies">A list of bodies.</param>
        /// <returns>The <see cref="Body"/> that is located at the center.</returns>
        public static Body Center(this IList<Body> bodies)
        {
            Body center = null;

            if (bodies != null && bodies.Count > 0)
            {
                float centerDistance = float.MaxValue;
                int centerIndex = 0;

                for (int i = 0; i < bodies.Count; i++)
                {
                    Vector3D tempLeft = bodies[i].Joints[JointType.HipLeft].Position;
                    Vector3D tempRight = bodies[i].Joints[JointType.HipRight].Position;

                    Vector3D centerHip = new Vector3D((tempLeft.X + tempRight.X) / 2, (tempLeft.Y + tempRight.Y) / 2, (tempLeft.Z + tempRight.Z) / 2);

                    // The body whose hip midpoint is nearest the optical axis (X = 0) is chosen,
                    // from either side.
                    float absCenter = Math.Abs(centerHip.X);

                    if (absCenter < centerDistance)
                    {
                        centerDistance = absCenter;
                        centerIndex = i;
                    }
                }

                center = bodies[centerIndex];
            }

            return center;
        }
    }
}
