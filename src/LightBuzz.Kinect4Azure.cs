namespace LightBuzz.Kinect4Azure
{
    /// <summary>
    /// Contains main functionality for Kinect sensor configuration.
    /// </summary>
    internal class NamespaceDoc
    {
    }
}
