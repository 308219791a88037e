namespace LightBuzz.Kinect4Azure
{
    /// <summary>Defines the camera type of the Azure Kinect sensor.</summary>
    public enum CameraType
    {
        /// <summary>Azure Kinect camera type.</summary>
        Kinect,
        /// <summary>Orbbec camera type.</summary>
        Orbbec
    }
}
