/*
 * Prefixes a message with a bracketed source tag and sends it to the Unity console at the matching
 * severity. A LogType value with no case in the switch is formatted but not logged.
 */
using System.Text;

namespace LightBuzz.Kinect4Azure
{
    static class Logger
    {
        public static void Log(string value, LogType type = LogType.Info, string source = "LIGHTBUZZ")
        {
            string message = Logger.Format(value, source);

            switch (type)
            {
                case LogType.Info:
                    UnityEngine.Debug.Log(message);
                    break;
                case LogType.Warning:
                    UnityEngine.Debug.LogWarning(message);
                    break;
                case LogType.Error:
                    UnityEngine.Debug.LogError(message);
                    break; 
            }
        }

        /// <summary>
        /// For example, Format("Started") returns "[LIGHTBUZZ] Started".
        /// </summary>
        public static string Format(string value, string source = "LIGHTBUZZ")
        {
            StringBuilder message = new StringBuilder();
            message.Append("[" + source + "] ");
            message.Append(value);
            return message.ToString();
        }
    }
}
