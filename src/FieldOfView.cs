namespace LightBuzz.Kinect4Azure
{
    /// <summary>A value indicating if a joint is occluded or not visible.</summary>
    public enum FieldOfView
    {
        /// <summary>The joint is visible.</summary>
        OK,
        /// <summary>The joint is outside the NFOV resolution.</summary>
        Limited
    }
}
