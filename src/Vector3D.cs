using System;

namespace LightBuzz.Kinect4Azure
{
    /// <summary>
    /// Represents a 3D vector or point.
    /// </summary>
    public class Vector3D
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Vector3D"/> class at zero.
        /// </summary>
        public Vector3D() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Vector3D"/> class with the specified coordinates.
        /// </summary>
        public Vector3D(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// The X coordinate.
        /// </summary>
        public float X { get; set; }

        /// <summary>
        /// The Y coordinate.
        /// </summary>
        public float Y { get; set; }

        /// <summary>
        /// The Z coordinate.
        /// </summary>
        public float Z { get; set; }

        /// <summary>
        /// Gets a new zero vector.
        /// </summary>
        public static Vector3D Zero => new Vector3D(0, 0, 0);

        /// <summary>
        /// Gets a new unit vector along positive Y.
        /// </summary>
        public static Vector3D Up => new Vector3D(0, 1, 0);

        /// <summary>
        /// Gets the length.
        /// </summary>
        public float Length => (float)Math.Sqrt(LengthSquared);

        /// <summary>
        /// Gets the squared length.
        /// </summary>
        public float LengthSquared => X * X + Y * Y + Z * Z;

        /// <summary>
        /// Gets this vector scaled to unit length.
        /// </summary>
        public Vector3D Normalized => Normalize(this);

        /// <summary>
        /// Scales the specified vector to unit length.
        /// </summary>
        public static Vector3D Normalize(Vector3D vector) => vector / vector.Length;

        /// <summary>
        /// Gets the dot product of two vectors.
        /// </summary>
        public static float Dot(Vector3D a, Vector3D b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        /// <summary>
        /// Gets the cross product of two vectors.
        /// </summary>
        public static Vector3D Cross(Vector3D a, Vector3D b) => new Vector3D(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        /// <summary>
        /// Gets the angle between two vectors, in degrees.
        /// </summary>
        public static float Angle(Vector3D a, Vector3D b)
        {
            // Rounding can take the cosine just past 1, where Acos has no value.
            double cosine = Math.Max(-1, Math.Min(1, Dot(a, b) / (a.Length * b.Length)));
            return (float)(Math.Acos(cosine) * 180 / Math.PI);
        }

        /// <summary>Adds two vectors.</summary>
        public static Vector3D operator +(Vector3D a, Vector3D b) => new Vector3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        /// <summary>Subtracts two vectors.</summary>
        public static Vector3D operator -(Vector3D a, Vector3D b) => new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        /// <summary>Scales a vector.</summary>
        public static Vector3D operator *(Vector3D a, float d) => new Vector3D(a.X * d, a.Y * d, a.Z * d);

        /// <summary>Divides a vector.</summary>
        public static Vector3D operator /(Vector3D a, float d) => new Vector3D(a.X / d, a.Y / d, a.Z / d);

        /// <summary>Whether two vectors have the same coordinates.</summary>
        public static bool operator ==(Vector3D a, Vector3D b) => a is null ? b is null : a.Equals(b);

        /// <summary>Whether two vectors differ.</summary>
        public static bool operator !=(Vector3D a, Vector3D b) => !(a == b);

        /// <summary>
        /// Determines whether the specified object is a vector with the same coordinates.
        /// </summary>
        public override bool Equals(object obj) => obj is Vector3D v && X == v.X && Y == v.Y && Z == v.Z;

        /// <summary>
        /// Returns the hash code of the coordinates.
        /// </summary>
        public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
    }
}
