using System.Collections.Generic;

namespace LightBuzz.Kinect4Azure
{
    /// <summary>
    /// Represents a Kinect body.
    /// A body consists of a list of joints.
    /// </summary>
    public class Body
    {
        /// <summary>
        /// The total amount of supported joint types.
        /// </summary>
        public static readonly int JointCount = System.Enum.GetValues(typeof(JointType)).Length;

        /// <summary>
        /// Gets the unique tracking ID.
        /// </summary>
        public uint ID { get; internal set; }

        /// <summary>
        /// Gets the joints collection.
        /// </summary>
        public Dictionary<JointType, Joint> Joints { get; internal set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Body"/> class.
        /// </summary>
        public Body()
        {
            // The dictionary starts empty. The body-selection helpers index HipLeft and HipRight
            // directly, so they throw if those keys are missing.
            Joints = new Dictionary<JointType, Joint>();
        }
    }
}
