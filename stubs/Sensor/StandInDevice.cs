// Stand-in for a connected camera. The real device can't run here: a caller (a test, the
// example) connects stand-ins, and the stand-in Device delivers only what was given here.
using System.Collections.Generic;
using Microsoft.Azure.Kinect.BodyTracking;

namespace Microsoft.Azure.Kinect.Sensor
{
    /// <summary>
    /// A camera that a caller connects, with what it sees.
    /// </summary>
    public class StandInDevice
    {
        /// <summary>
        /// The connected devices, in index order; Device.GetInstalledCount counts them.
        /// </summary>
        public static List<StandInDevice> Connected { get; } = new List<StandInDevice>();

        /// <summary>
        /// The serial number.
        /// </summary>
        public string SerialNum { get; set; } = string.Empty;

        /// <summary>
        /// The firmware signature.
        /// </summary>
        public FirmwareSignature FirmwareSignature { get; set; }

        /// <summary>
        /// Whether a cable is in the sync-in jack.
        /// </summary>
        public bool SyncInJackConnected { get; set; }

        /// <summary>
        /// Whether a cable is in the sync-out jack.
        /// </summary>
        public bool SyncOutJackConnected { get; set; }

        /// <summary>
        /// The color image as the device streams it in the configured format: JPEG bytes for
        /// ColorMJPG, BGRA bytes for ColorBGRA32, of the configured resolution.
        /// </summary>
        public byte[] Color { get; set; }

        /// <summary>
        /// The depth image in millimetres, of the configured depth mode's size.
        /// </summary>
        public ushort[] Depth { get; set; }

        /// <summary>
        /// The IMU sample.
        /// </summary>
        public ImuSample ImuSample { get; set; }

        /// <summary>
        /// The bodies in view: ID and the joints in millimetres, in the depth camera's space,
        /// indexed by JointId.
        /// </summary>
        public List<(uint Id, Joint[] Joints)> Bodies { get; } = new List<(uint Id, Joint[] Joints)>();

        /// <summary>
        /// The body index map of the bodies in view, a byte per depth pixel; null for all background.
        /// </summary>
        public byte[] BodyIndexMap { get; set; }

        /// <summary>
        /// The configuration the cameras were last started with.
        /// </summary>
        public DeviceConfiguration Configuration { get; internal set; }

        /// <summary>
        /// Whether a Device holds this camera open.
        /// </summary>
        public bool IsOpen { get; internal set; }
    }
}
