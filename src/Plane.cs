using System;

namespace LightBuzz.Kinect4Azure
{
    /// <summary>
    /// A plane stored as a normal, a point on it, and the dot product of the two.
    /// </summary>
    internal class Plane
    {
        public const float Threshold = 0.2f;

        #region Properties

        // Vector normal to the plane,
        // Normal which indicates the direction in which the plane is facing and orientation
        public Vector3D normal { get; set; } = Vector3D.Zero;

        // a point where the plane is located on the cloud data
        public Vector3D origin { get; set; } = Vector3D.Zero;

        // The distance of the plane to the camera,
        // The distance of the plane to the origin in the chosen direction of the normal.
        public float height { get; set; } = 0;

        #endregion Properties

        #region Methods

        public Plane()
        {
        }

        public Plane(Vector3D n, Vector3D o)
        {
            normal = new Vector3D(n.X, n.Y, n.Z);
            // The normal is flipped whenever its Y is positive, so every plane built here faces
            // negative Y.
            if (n.Y > 0)
            {
                normal *= -1;
            }

            origin = new Vector3D(o.X, o.Y, o.Z);
            // Height is the offset d of normal . p + d = 0, from the flipped normal, so Distance
            // is 0 on the plane. For example, n=(0,1,0) and o=(0,2,0) give height 2 with normal
            // (0,-1,0).
            height = -(normal.X * o.X + normal.Y * o.Y + normal.Z * o.Z);
        }

        // zero values of the plane
        public static Plane Zero() { return new Plane(Vector3D.Zero, Vector3D.Zero); }

        /// <summary>
        /// The values must match exactly; no tolerance is applied.
        /// </summary>
        public static bool Equals(Plane plane1, Plane plane2)
        {
            return plane1.normal == plane2.normal && plane1.origin == plane2.origin && plane1.height == plane2.height;
        }

        public Vector3D ProjectVector(Vector3D vector)
        {
            // Dividing by LengthSquared keeps the projection correct for a normal that is not unit
            // length. A zero normal divides by zero.
            return vector - normal * (Vector3D.Dot(vector, normal) / normal.LengthSquared);
        }

        public Vector3D ProjectPoint(Vector3D point)
        {
            return origin + ProjectVector(point - origin);
        }

        public float Distance(Vector3D point)
        {
            // This adds height rather than subtracting it, so the result is a true distance only
            // under the sign convention set by the constructor.
            return Math.Abs(point.X * normal.X + point.Y * normal.Y + point.Z * normal.Z + height) / normal.Length;
        }

        #endregion Methods
    }
}
