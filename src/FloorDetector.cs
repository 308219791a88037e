using System;
using System.Collections.Generic;

using UnityEngine;

namespace LightBuzz.Kinect4Azure
{
    /// <summary>
    /// Two floor finders live here: a gravity-aligned histogram search (DetectFloorPlane) and a
    /// random three-point search (Update).
    /// </summary>
    internal class FloorDetector
    {
        #region Private members

        //The gravity of the earth (m/s^2).
        private const float Gravity = 9.81f;
        // Cosine of angle between 2 vectors ~= 22 deg
        private const float Cosine22Deg = 0.93f;
        // Meters
        private const float PlaneDisplacementRange = .05f;
        // Degrees
        private const float PlaneMaxTilt = 5f;
        // The minimum bin size to accept.
        private const int MinIndexSize = 3;
        // HistogramBin aggregation factor.
        private const int BinAggregation = 6;
        // Row-major, so 9 entries.
        private const int extrinsics_rotation_matrix_size = 9;
         
        /// <summary>
        /// Histogram bins are structs, so a count is changed by writing a whole new bin back into
        /// the array.
        /// </summary>
        private struct HistogramBin
        {
            public int count { get; set; }
            public float leftEdge { get; set; }
        }

        // Creates a histogram with uniformly spaced bins across the range of values.
        private HistogramBin[] Histogram(List<float> values, float binSize)
        {
            var minDist = float.MaxValue;
            var maxDist = float.MinValue;
            
            foreach (var v in values)
            {
                if (v < minDist) minDist = v;
                if (v > maxDist) maxDist = v;
            }

            // One extra bin makes the maximum value land in the last bin. For a range of 0.05 and
            // a bin size of 0.05/6, this gives 1 + 6 = 7 bins. An empty list leaves min and max at
            // their sentinels, and the subtraction overflows.
            int binCount = 1 + (int)((maxDist - minDist) / binSize);
            var bins = new HistogramBin[binCount];
            for (int i = 0; i < binCount; i++)
            {
                HistogramBin bin = new HistogramBin { count = 0, leftEdge = i * binSize + minDist };
                bins[i] = bin;
            }

            foreach (var v in values)
            {
                // Truncation puts each value in the bin whose left edge is at or below it.
                int index = (int)((v - minDist) / binSize);
                HistogramBin bin = bins[index];
                bins[index] = new HistogramBin { count = bin.count + 1, leftEdge = bin.leftEdge };
            }

            return bins;
        }

        private Plane FitPlaneToInlierPoints(List<Vector3D> cloudPoints, List<int> inlierIndices)
        {
            // Fewer than three points cannot define a plane, so the zero plane is returned as a
            // "not found" value.
            if (inlierIndices.Count < MinIndexSize)
            {
                return Plane.Zero();
            }

            //These variables are from Appendix C of https://arxiv.org/pdf/1803.02380.pdf, described below.

            //Compute the centroid.
            var centroid = Vector3D.Zero;
            foreach (int i in inlierIndices)
            {
                centroid += cloudPoints[i];
            }
            centroid /= inlierIndices.Count;

            // Compute the covariance.
            var xx = 0f; var xy = 0f; var xz = 0f; var yy = 0f; var yz = 0f; var zz = 0f;

            foreach (int i in inlierIndices)
            {
                Vector3D xyz = cloudPoints[i] - centroid;
                xx += xyz.X * xyz.X;
                xy += xyz.X * xyz.Y;
                xz += xyz.X * xyz.Z;
                yy += xyz.Y * xyz.Y;
                yz += xyz.Y * xyz.Z;
                zz += xyz.Z * xyz.Z;
            }

            //The "detector tensor" is the covariance divided by the point count.  Because the points are
            //already centered around 0, we are already in the right reference frame to compute the normals of the plane.
            //This is the same as basis vectors.

            float determinantX = yy * zz - yz * yz;
            // These are the determinants of the 2x2 minors of the covariance matrix. The largest
            // one picks the axis that gives the most stable normal.
            float determinantY = xx * zz - xz * xz;
            float determinantZ = xx * yy - xy * xy;

            float mostAccurateNormalMagnitude = Math.Max(Math.Max(determinantX, determinantY), determinantZ);

            // A non-positive determinant means the points are collinear or coincident, so no
            // normal can be found.
            if (mostAccurateNormalMagnitude <= 0)
            {
                return Plane.Zero();
            }

            Vector3D normal = Vector3D.Zero; 
            if (mostAccurateNormalMagnitude == determinantX)
            {
                normal = new Vector3D(determinantX, xz * yz - xy * zz, xy * yz - xz * yy);
            }
            else if (mostAccurateNormalMagnitude == determinantY)
            {
                normal = new Vector3D(xz * yz - xy * zz, determinantY, xy * xz - yz * xx);
            }
            else
            {
                normal = new Vector3D(xy * yz - xz * yy, xy * xz - yz * xx, determinantZ);
            }

            // The constructor will flip a normal that has positive Y.
            return new Plane(Vector3D.Normalize(normal), centroid);
        }

        // Gravity is down
        public Vector3D GetGravityVector(Vector3D imu, float[] rotation3x3)
        {
            // The rotation must be a row-major 3x3 matrix held as 9 floats.
            if (rotation3x3.Length != extrinsics_rotation_matrix_size)
            {
                Debug.LogError("Invalid rotation matrix size.");
                return Vector3D.Zero;
            }

            // The reading is used only when its magnitude is within 0.2 of 9.81, that is, when the
            // device is nearly still. Otherwise a zero vector signals that gravity is unknown.
            if (Math.Abs(imu.Length - Gravity) < Plane.Threshold)
            {
                // Row major:
                Vector3D row0 = new Vector3D(rotation3x3[0], rotation3x3[1], rotation3x3[2]);
                Vector3D row1 = new Vector3D(rotation3x3[3], rotation3x3[4], rotation3x3[5]);
                Vector3D row2 = new Vector3D(rotation3x3[6], rotation3x3[7], rotation3x3[8]);

                // IMU readings are a reaction force - so they're positive when the commoving frame
                var imu3 = new Vector3D(Vector3D.Dot(row0, imu), Vector3D.Dot(row1, imu), Vector3D.Dot(row2, imu));
                // The accelerometer measures the reaction to gravity, so the rotated reading is
                // negated to get the downward gravity vector.
                return imu3 * -1;
            }

            return Vector3D.Zero;
        }

        #endregion Private members

        // Detects the floor plane from a histogram of the point offsets along the up direction.
        public Plane DetectFloorPlane(List<Vector3D> cloudPoints, Vector3D imu, int minimumFloorPointCount, float[] rotation)
        {
            // A zero gravity vector here makes the method skip detection and return the zero
            // plane.
            Vector3D gravity = GetGravityVector(imu, rotation);

            if (gravity != Vector3D.Zero && cloudPoints.Count > 0)
            {
                Vector3D up = Vector3D.Normalize(gravity * -1);

                List<float> offsets = new List<float>(cloudPoints.Count);
                for (int i = 0; i < cloudPoints.Count; i++)
                {
                    // Each offset is the point's height along the up direction.
                    offsets.Add(Vector3D.Dot(up, cloudPoints[i]));
                }

                // The window is 6 bins wide, one bin is about 0.0083 m, and together they cover
                // 0.05 m.
                float binSize = PlaneDisplacementRange / BinAggregation;
                HistogramBin[] histogram = Histogram(offsets, binSize);

                // Cumulative counts of the histogram bins.
                int[] cumulative = new int[histogram.Length];
                cumulative[0] = histogram[0].count;
                for (int i = 1; i < histogram.Length; i++)
                {
                    cumulative[i] = cumulative[i - 1] + histogram[i].count;
                }

                // The check confirms that every offset was counted exactly once.
                if (cumulative.Length == 0 || cumulative[cumulative.Length - 1] != offsets.Count)
                {
                    return Plane.Zero();
                }

                // The scan starts at 1 so that leftIndex - 1 is valid. This means bin 0, the
                // lowest offsets, is never the left edge of a window.
                for (int i = 1; i + BinAggregation < cumulative.Length; i++)
                {
                    int leftIndex = i;
                    int rightIndex = i + BinAggregation;

                    // The first window, from the lowest offset upward, that holds more than
                    // minimumFloorPointCount points is treated as the floor candidate. Only this
                    // first window is fitted.
                    if (cumulative[rightIndex - 1] - cumulative[leftIndex - 1] > minimumFloorPointCount)
                    {
                        float minOffset = histogram[leftIndex].leftEdge;
                        float maxOffset = histogram[rightIndex].leftEdge;

                        List<int> inlierIndices = new List<int>();
                        for (int j = 0; j < offsets.Count; j++)
                        {
                            if (minOffset <= offsets[j] && offsets[j] < maxOffset)
                            {
                                inlierIndices.Add(j);
                            }
                        }

                        Plane plane = FitPlaneToInlierPoints(cloudPoints, inlierIndices);

                        if (plane.origin != Vector3D.Zero && plane.normal != Vector3D.Zero)
                        {
                            // This orients the fitted normal along up before the angle is
                            // measured.
                            if (Vector3D.Dot(up, plane.normal) < 0)
                            {
                                plane = new Plane(plane.normal * -1, plane.origin);
                            }

                            float tilt = (float)Math.Acos(Vector3D.Dot(up, plane.normal)) * 180f / (float)Math.PI;
                            // When the fit is within 5 degrees of up, the plane is snapped to the
                            // gravity direction and the fitted centroid is kept.
                            if (tilt < PlaneMaxTilt)
                            {
                                plane = new Plane(up, plane.origin);
                                return plane;
                            }
                        }

                        // A failed fit of the first dense window ends the search. Later windows
                        // are not tried.
                        return Plane.Zero();
                    }
                }
            }

            return Plane.Zero();
        }

        // Function Update. Detect the floor plane in a 3D point cloud using the RANSAC method 
        // data: the pointcloud 3D position
        // Return: The floor plane
        public Plane Update(List<Vector3D> data, float maxDist, float consensus_factor, float max_tries_factor, float point_range_factor, Vector3D imu)
        {
            Plane floor_plane = Plane.Zero();

            // If data is in our format (x points red, y points up), imu is not pointing up but rather some default value.
            Vector3D imu3 = Vector3D.Up;
            // A default Up value for imu is used as is. Any other reading has its Z negated.
            if(imu != Vector3D.Up)
            {
                imu3 = new Vector3D(imu.X, imu.Y, -imu.Z);
            }

            // Zero points are removed because they represent missing depth. The caller's list is
            // changed in place.
            data.RemoveAll(a => a == Vector3D.Zero);
            
            // Sort to use points that are high to the camera, as they're more likely to be the floor (compare positive Y axis in camera's coordinates with sample1 and sample2's 3rd element's y value)
            data.Sort((a, b) => b.Y.CompareTo(a.Y));

            // All three thresholds are fractions of the point count. Factors that make point_range
            // 0 will make the Random.Next calls throw.
            int minimum_consensus = (int)(data.Count * consensus_factor);
            int max_tries = (int)(data.Count * max_tries_factor);
            int point_range = (int)(data.Count * point_range_factor);

            var has_found_plane = false;
            var total_plane_fit_tries = 0;
            var random = new System.Random();

            while (!has_found_plane && total_plane_fit_tries < max_tries)
            {
                Vector3D sample1 = data[random.Next(0, point_range)];
                Vector3D sample2 = data[random.Next(0, point_range)];
                Vector3D sample3 = data[random.Next(0, point_range)];

                Vector3D normal = Vector3D.Cross(sample2 - sample1, sample3 - sample1).Normalized;

                // Resample until the plane is roughly perpendicular to the up direction; each
                // resample counts as a try, and no plane is found once the tries run out.
                while (Math.Abs(Vector3D.Dot(normal, imu3)) < Cosine22Deg)
                {
                    if (++total_plane_fit_tries >= max_tries) return floor_plane;
                    sample2 = data[random.Next(0, point_range)];
                    sample3 = data[random.Next(0, point_range)];
                    normal = Vector3D.Cross(sample2 - sample1, sample3 - sample1).Normalized;
                }

                Vector3D rand_point, v;
                float plane_distance;
                int consensus = 0;

                // Only the first point_range points are used, after sorting by Y in descending
                // order.
                for (int i = 0; i < point_range; ++i)
                {
                    rand_point = data[i];
                    v = sample1 - rand_point;
                    plane_distance = Math.Abs(Vector3D.Dot(v, normal));
                    if (plane_distance <= maxDist)
                    {
                        consensus++;
                    }
                    if (consensus >= minimum_consensus)
                    {
                        has_found_plane = true;
                        break;
                    }
                }

                if (has_found_plane)
                {
                    floor_plane = new Plane(normal, sample1);
                }
                else
                {
                    total_plane_fit_tries++;
                }
            }

            return floor_plane;
        }
    }
}
