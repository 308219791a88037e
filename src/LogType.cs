namespace LightBuzz.Kinect4Azure
{
    /// <summary>The log type of a message.</summary>
    enum LogType
    {
        /// <summary>Log the message as info.</summary>
        Info,
        /// <summary> Log the message as a warning.</summary>
        Warning,
        /// <summary>Log the message as an error.</summary>
        Error
    }
}
