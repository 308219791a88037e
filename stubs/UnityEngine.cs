// Stand-in for the game engine's scripting API (UnityEngine): only the members that the library
// calls. The engine itself is not rebuilt; log messages go to the console.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Writes log messages to the console.
    /// </summary>
    public static class Debug
    {
        /// <summary>
        /// Logs a message.
        /// </summary>
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        /// <summary>
        /// Logs a warning.
        /// </summary>
        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        /// <summary>
        /// Logs an error.
        /// </summary>
        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }
    }

    /// <summary>
    /// Texture pixel formats.
    /// </summary>
    public enum TextureFormat
    {
        /// <summary>Three bytes a pixel: red, green, blue.</summary>
        RGB24 = 3,
        /// <summary>Four bytes a pixel: blue, green, red, alpha.</summary>
        BGRA32 = 14
    }

    /// <summary>
    /// Marks a private field as serialized.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    /// <summary>
    /// Puts a header above a field in the inspector.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new header.
        /// </summary>
        public HeaderAttribute(string header)
        {
        }
    }

    /// <summary>
    /// Gives a field a tooltip in the inspector.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new tooltip.
        /// </summary>
        public TooltipAttribute(string tooltip)
        {
        }
    }

    /// <summary>
    /// Limits a numeric field to a range in the inspector.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new range.
        /// </summary>
        public RangeAttribute(float min, float max)
        {
        }
    }
}
