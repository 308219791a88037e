namespace LightBuzz.Kinect4Azure
{
    /// <summary>A joint (C#). Please see the [Body Tracking SDK documentation](https://docs.microsoft.com/en-us/azure/Kinect-dk/body-joints) for more information.</summary>
    public enum JointType { Pelvis, SpineNaval, SpineChest, Neck, ClavicleLeft, ShoulderLeft, ElbowLeft, WristLeft, HandLeft, HandtipLeft, ThumbLeft, ClavicleRight, ShoulderRight, ElbowRight, WristRight, HandRight, HandtipRight, ThumbRight, HipLeft, KneeLeft, AnkleLeft, FootLeft, HipRight, KneeRight, AnkleRight, FootRight, Head, Nose, EyeLeft, EarLeft, EyeRight, EarRight }
}
