using System;

namespace LightBuzz.Kinect4Azure
{
    /// <summary>
    /// Represents a Floor object
    /// </summary>
    public class Floor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Floor"/> class with the specified coordinates.
        /// </summary>
        /// <param name="x">The horizontal position of the <see cref="Floor"/> object.</param>
        /// <param name="y">The vertical position of the <see cref="Floor"/> object.</param>
        /// <param name="z">The depth position of the <see cref="Floor"/> object.</param>
        /// <param name="w">The height of the floor.</param>
        public Floor(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Floor"/> class which is a cope of the <see cref="Floor"/> specified.
        /// </summary>
        /// <param name="other">The <see cref="Floor"/> to copy.</param>
        public Floor(Floor other)
        {
            if (other != null)
            {
                X = other.X;
                Y = other.Y;
                Z = other.Z;
                W = other.W;
            }
        }

        #region Members

        /// <summary>
        /// The horizontal position of this <see cref="Floor"/> object.
        /// </summary>
        public float X;

        /// <summary>
        /// The vertical position of this <see cref="Floor"/> object.
        /// </summary>
        public float Y;

        /// <summary>
        /// The depth position of this <see cref="Floor"/> object.
        /// </summary>
        public float Z;

        /// <summary>
        /// The height of the floor.
        /// </summary>
        public float W;

        /// <summary>
        /// Gets the height of the camera above the floor, in meters.
        /// </summary>
        public float Height
        {
            // The absolute value is taken because W's sign depends on the normal's direction.
            get
            {
                return Math.Abs(W);
            }
        }

        /// <summary>
        /// The camera tilt.
        /// </summary>
        public float Tilt
        {
            get
            {
                float tilt = float.NaN;
                Vector3D normal = new Vector3D(X, Y, Z);
                Vector3D up = Vector3D.Up;

                // A zero normal, which is what detection returns on failure, leaves tilt as NaN.
                if (normal != Vector3D.Zero)
                {
                    // The floor normal points roughly opposite Up, so 180 minus the angle is the
                    // tilt from level. A negative normal Z flips the sign.
                    tilt = 180.0f - Vector3D.Angle(normal, up);
                    if (normal.Z < 0)
                    {
                        tilt = -tilt;
                    }
                }

                return tilt;
            }
        }

        /// <summary>
        /// Determines if the floor is confirmed.
        /// </summary>
        public FieldOfView FieldOfView
        {
            get
            {
                // This is OK only when a tilt can be computed, which in practice means a floor was
                // found.
                return !float.IsNaN(Tilt) && !float.IsInfinity(Tilt) ? FieldOfView.OK : FieldOfView.Limited;
            }
        }

        #endregion Members

        /// <summary>
        /// Gets the distance from the floor of the specified point.
        /// </summary>
        /// <param name="point">The <see cref="Vector3D"/> point to calculate the distance.</param>
        public float Distance(Vector3D point)
        {
            // Unlike Plane.Distance, the result is not divided by the normal's length, so it is in
            // meters only when the normal is unit length.
            return Math.Abs(point.X * X + point.Y * Y + point.Z * Z + W);
        }
    }
}
