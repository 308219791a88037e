/*
 * Translates this library's configuration and tracking enums to and from the Azure Kinect sensor
 * and body-tracking SDK enums, and gives the pixel size of each color resolution and depth mode.
 * The public Size overloads answer frame-size questions for callers. The internal To... methods
 * turn library settings into SDK values, or turn SDK joint ids and confidence levels into this
 * library's types. Each method is a self-contained switch with no shared state, so the calls can
 * happen in any order. Most of the switches throw ArgumentOutOfRangeException for a value they do
 * not list; ToKinectFPS instead falls back to 30 frames per second.
 */
using System;

namespace LightBuzz.Kinect4Azure
{
    /// <summary>
    /// Provides extension methods for the <see cref="ColorResolution"/> and <see cref="DepthMode"/> types.
    /// </summary>
    public static class ConfigurationExtensions
    {
        /// <summary>
        /// Gets the width and height size of the specified color resolution.
        /// </summary>
        /// <param name="resolution">The <see cref="ColorResolution"/> to return its sizes.</param>
        /// <returns>Sizes of the specified color resolution.</returns>
        public static Size Size(this ColorResolution resolution)
        {
            // Both dimensions start at zero, and the OFF case only breaks, so OFF yields a 0 by 0
            // Size instead of an exception.
            int width = 0, height = 0;

            // Each enabled resolution maps to a fixed frame size. For example, 720P gives 1280 by
            // 720, while 1536P gives 2048 by 1536 and 3072P gives 4096 by 3072, which are the two
            // 4:3 sizes among otherwise 16:9 ones.
            switch (resolution)
            {
                case ColorResolution.ColorResolution_OFF:
                    break;
                case ColorResolution.ColorResolution_720P:
                    width = 1280;
                    height = 720;
                    break;
                case ColorResolution.ColorResolution_1080P:
                    width = 1920;
                    height = 1080;
                    break;
                case ColorResolution.ColorResolution_1440P:
                    width = 2560;
                    height = 1440;
                    break;
                case ColorResolution.ColorResolution_1536P:
                    width = 2048;
                    height = 1536;
                    break;
                case ColorResolution.ColorResolution_2160P:
                    width = 3840;
                    height = 2160;
                    break;
                case ColorResolution.ColorResolution_3072P:
                    width = 4096;
                    height = 3072;
                    break;
                default:
                    // A value outside the listed members, such as an integer cast to
                    // ColorResolution, throws rather than returning a zero size, so only OFF
                    // produces 0 by 0.
                    throw new ArgumentOutOfRangeException(nameof(resolution), resolution, null);
            }

            return new Size(width, height);
        }

        /// <summary>
        /// Gets the width and height size of the specified <see cref="DepthMode"/>.
        /// </summary>
        /// <param name="mode">The <see cref="DepthMode"/> to return its sizes.</param>
        /// <returns>Sizes of the specified depth mode.</returns>
        public static Size Size(this DepthMode mode)
        {
            // As with color, the Off case keeps these zeros and returns an empty 0 by 0 Size.
            int width = 0, height = 0;

            // Each binned mode reports half the width and height of the unbinned mode with the
            // same field of view: NFOV_Unbinned is 640 by 576 and NFOV_2X2Binned is 320 by 288,
            // while WFOV_Unbinned is 1024 by 1024 and WFOV_2X2Binned is 512 by 512.
            switch (mode)
            {
                case DepthMode.Off:
                    break;
                case DepthMode.NFOV_2X2Binned:
                    width = 320;
                    height = 288;
                    break;
                case DepthMode.NFOV_Unbinned:
                    width = 640;
                    height = 576;
                    break;
                case DepthMode.WFOV_2X2Binned:
                    width = 512;
                    height = 512;
                    break;
                case DepthMode.WFOV_Unbinned:
                    width = 1024;
                    height = 1024;
                    break;
                // PassiveIR shares the 1024 by 1024 size of WFOV_Unbinned.
                case DepthMode.PassiveIR:
                    width = 1024;
                    height = 1024;
                    break;
                default:
                    // Values outside the six listed members throw, matching ToKinectDepthMode.
                    throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
            }

            return new Size(width, height);
        }

        /// <summary>
        /// Unlike the other conversions here, any value other than the three listed, including an
        /// integer cast to FramesPerSecond, becomes FPS30 instead of throwing, so this method never
        /// raises an exception.
        /// </summary>
        internal static Microsoft.Azure.Kinect.Sensor.FPS ToKinectFPS(this FramesPerSecond fps)
        {
            switch (fps)
            {
                case FramesPerSecond.FPS_5: return Microsoft.Azure.Kinect.Sensor.FPS.FPS5;
                case FramesPerSecond.FPS_15: return Microsoft.Azure.Kinect.Sensor.FPS.FPS15;
                case FramesPerSecond.FPS_30: return Microsoft.Azure.Kinect.Sensor.FPS.FPS30;
                default: return Microsoft.Azure.Kinect.Sensor.FPS.FPS30;
            }
        }

        /// <summary>
        /// Maps each ColorFormat member to the SDK ImageFormat of the matching name. DEPTH16, IR16
        /// and the custom members also belong to ColorFormat and map to the SDK's depth, infrared
        /// and custom image formats, so the result is not always a color image format.
        /// </summary>
        internal static Microsoft.Azure.Kinect.Sensor.ImageFormat ToKinectColorFormat(this ColorFormat format)
        {
            switch (format)
            {
                case ColorFormat.MJPG: return Microsoft.Azure.Kinect.Sensor.ImageFormat.ColorMJPG;
                case ColorFormat.NV12: return Microsoft.Azure.Kinect.Sensor.ImageFormat.ColorNV12;
                case ColorFormat.YUY2: return Microsoft.Azure.Kinect.Sensor.ImageFormat.ColorYUY2;
                case ColorFormat.BGRA32: return Microsoft.Azure.Kinect.Sensor.ImageFormat.ColorBGRA32;
                case ColorFormat.DEPTH16: return Microsoft.Azure.Kinect.Sensor.ImageFormat.Depth16;
                case ColorFormat.IR16: return Microsoft.Azure.Kinect.Sensor.ImageFormat.IR16;
                case ColorFormat.CUSTOM8: return Microsoft.Azure.Kinect.Sensor.ImageFormat.Custom8;
                case ColorFormat.CUSTOM16: return Microsoft.Azure.Kinect.Sensor.ImageFormat.Custom16;
                case ColorFormat.CUSTOM: return Microsoft.Azure.Kinect.Sensor.ImageFormat.Custom;
                default: throw new ArgumentOutOfRangeException(nameof(format), format, null);
            }
        }

        /// <summary>
        /// Accepts exactly the seven members that Size(ColorResolution) accepts and throws for the
        /// same values, so a resolution that passes one of these methods passes the other.
        /// </summary>
        internal static Microsoft.Azure.Kinect.Sensor.ColorResolution ToKinectColorResolution(this ColorResolution resolution)
        {
            switch (resolution)
            {
                case ColorResolution.ColorResolution_OFF: return Microsoft.Azure.Kinect.Sensor.ColorResolution.Off;
                case ColorResolution.ColorResolution_720P: return Microsoft.Azure.Kinect.Sensor.ColorResolution.R720p;
                case ColorResolution.ColorResolution_1080P: return Microsoft.Azure.Kinect.Sensor.ColorResolution.R1080p;
                case ColorResolution.ColorResolution_1440P: return Microsoft.Azure.Kinect.Sensor.ColorResolution.R1440p;
                case ColorResolution.ColorResolution_1536P: return Microsoft.Azure.Kinect.Sensor.ColorResolution.R1536p;
                case ColorResolution.ColorResolution_2160P: return Microsoft.Azure.Kinect.Sensor.ColorResolution.R2160p;
                case ColorResolution.ColorResolution_3072P: return Microsoft.Azure.Kinect.Sensor.ColorResolution.R3072p;
                default: throw new ArgumentOutOfRangeException(nameof(resolution), resolution, null);
            }
        }

        /// <summary>
        /// Accepts the same six members as Size(DepthMode) and throws for the same values, so the
        /// two methods stay in step.
        /// </summary>
        internal static Microsoft.Azure.Kinect.Sensor.DepthMode ToKinectDepthMode(this DepthMode depthMode)
        {
            switch (depthMode)
            {
                case DepthMode.Off: return Microsoft.Azure.Kinect.Sensor.DepthMode.Off;
                case DepthMode.NFOV_2X2Binned: return Microsoft.Azure.Kinect.Sensor.DepthMode.NFOV_2x2Binned;
                case DepthMode.NFOV_Unbinned: return Microsoft.Azure.Kinect.Sensor.DepthMode.NFOV_Unbinned;
                case DepthMode.WFOV_2X2Binned: return Microsoft.Azure.Kinect.Sensor.DepthMode.WFOV_2x2Binned;
                case DepthMode.WFOV_Unbinned: return Microsoft.Azure.Kinect.Sensor.DepthMode.WFOV_Unbinned;
                case DepthMode.PassiveIR: return Microsoft.Azure.Kinect.Sensor.DepthMode.PassiveIR;
                default: throw new ArgumentOutOfRangeException(nameof(depthMode), depthMode, null);
            }
        }

        /// <summary>
        /// Converts a body-tracking SDK joint id to this library's JointType with one case per
        /// joint, 32 in all. HipLeft and HipRight map to the JointType keys that the BodyExtensions
        /// selectors read to find each body's hip center. An id with no case here throws rather
        /// than yielding a default joint.
        /// </summary>
        internal static JointType ToLightBuzzJoint(this Microsoft.Azure.Kinect.BodyTracking.JointId jointID)
        {
            switch (jointID)
            {
                case Microsoft.Azure.Kinect.BodyTracking.JointId.Pelvis: return JointType.Pelvis;
                case Microsoft.Azure.Kinect.BodyTracking.JointId.SpineNavel: return JointType.SpineNaval;
                case Microsoft.Azure.Kinect.BodyTracking.JointId.SpineChest: return JointType.SpineChest;
                case Microsoft.Azure.Kinect.BodyTracking.JointId.Neck: return JointType.Neck;
                case Microsoft.Azure.Kinect.BodyTracking.JointId.ClavicleLeft: return JointType.ClavicleLeft;
                case Microsoft.Azure.Kinect.BodyTracking.JointId.ShoulderLeft: return JointType.ShoulderLeft;
                case Microsoft.Azure.Kinect.BodyTracking.JointId.ElbowLeft: return JointType.ElbowLeft;
                case Microsoft.Azure.Kinect.BodyTracking.JointId.WristLeft: return JointType.WristLeft;
                case Microsoft.Azure.Kinect.BodyTracking.JointId.HandLeft: return JointType.HandLeft;
                case Microsoft.Azure.Kinect.BodyTracking.JointId.HandTipLeft: return JointType.HandtipLeft;
                case Microsoft.Azure.Kinect.BodyTracking.JointId.ThumbLeft: return JointType.ThumbLeft;
                case Microsoft.Azure.Kinect.BodyTracking.JointId.ClavicleRight: return JointType.ClavicleRight;
                case Microsoft.Azure.Kinect.BodyTracking.JointId.ShoulderRight: return JointType.ShoulderRight;
                case Microsoft.Azure.Kinect.BodyTracking.JointId.ElbowRight: return JointType.ElbowRight;
                case Microsoft.Azure.Kinect.BodyTracking.JointId.WristRight: return JointType.WristRight;
                case Microsoft.Azure.Kinect.BodyTracking.JointId.HandRight: return JointType.HandRight;
                case Microsoft.Azure.Kinect.BodyTracking.JointId.HandTipRight: return JointType.HandtipRight;
                case Microsoft.Azure.Kinect.BodyTracking.JointId.ThumbRight: return JointType.ThumbRight;
                case Microsoft.Azure.Kinect.BodyTracking.JointId.HipLeft: return JointType.HipLeft;
                case Microsoft.Azure.Kinect.BodyTracking.JointId.KneeLeft: return JointType.KneeLeft;
                case Microsoft.Azure.Kinect.BodyTracking.JointId.AnkleLeft: return JointType.AnkleLeft;
                case Microsoft.Azure.Kinect.BodyTracking.JointId.FootLeft: return JointType.FootLeft;
                case Microsoft.Azure.Kinect.BodyTracking.JointId.HipRight: return JointType.HipRight;
                case Microsoft.Azure.Kinect.BodyTracking.JointId.KneeRight: return JointType.KneeRight;
                case Microsoft.Azure.Kinect.BodyTracking.JointId.AnkleRight: return JointType.AnkleRight;
                case Microsoft.Azure.Kinect.BodyTracking.JointId.FootRight: return JointType.FootRight;
                case Microsoft.Azure.Kinect.BodyTracking.JointId.Head: return JointType.Head;
                case Microsoft.Azure.Kinect.BodyTracking.JointId.Nose: return JointType.Nose;
                case Microsoft.Azure.Kinect.BodyTracking.JointId.EyeLeft: return JointType.EyeLeft;
                case Microsoft.Azure.Kinect.BodyTracking.JointId.EarLeft: return JointType.EarLeft;
                case Microsoft.Azure.Kinect.BodyTracking.JointId.EyeRight: return JointType.EyeRight;
                case Microsoft.Azure.Kinect.BodyTracking.JointId.EarRight: return JointType.EarRight;
                default: throw new ArgumentOutOfRangeException(nameof(jointID), jointID, null);
            }
        }

        /// <summary>
        /// Maps each SDK confidence level to the TrackingState of the same name. The Count member
        /// passes through as TrackingState.Count rather than being rejected, and only values
        /// outside the five listed throw.
        /// </summary>
        internal static TrackingState ToLightBuzzTrackingState(this Microsoft.Azure.Kinect.BodyTracking.JointConfidenceLevel confidence)
        {
            switch (confidence)
            {
                case Microsoft.Azure.Kinect.BodyTracking.JointConfidenceLevel.None: return TrackingState.None;
                case Microsoft.Azure.Kinect.BodyTracking.JointConfidenceLevel.Low: return TrackingState.Low;
                case Microsoft.Azure.Kinect.BodyTracking.JointConfidenceLevel.Medium: return TrackingState.Medium;
                case Microsoft.Azure.Kinect.BodyTracking.JointConfidenceLevel.High: return TrackingState.High;
                case Microsoft.Azure.Kinect.BodyTracking.JointConfidenceLevel.Count: return TrackingState.Count;
                default: throw new ArgumentOutOfRangeException(nameof(confidence), confidence, null);
            }
        }
    }
}
