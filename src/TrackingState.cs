namespace LightBuzz.Kinect4Azure
{
    /// <summary>Indicates the detection method used in a joint/body.</summary>
    public enum TrackingState
    {
        /// <summary>Joint/body not tracked.</summary>
        None,
        /// <summary> The joint is outside the FOV of the depth 'pod', and was estimated by human pose prediction from the known pelvis position under the assumption that the body is being tracked by sufficient parts of the body.</summary>
        Low,
        /// <summary>Joint/body tracked by SDK algorithm inferred from depth and human pose.</summary>
        Medium,
        /// <summary>Joint tracked directly from clean depth.</summary>
        High,
        /// <summary>Unused.</summary>
        Count
    }
}
