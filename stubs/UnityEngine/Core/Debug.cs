// Stand-in for the Unity engine (UnityEngine): Debug, which writes each message as one line to the console.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Log messages, one line each on standard output.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message)
        {
            Write("", message);
        }

        public static void LogWarning(object message)
        {
            Write("Warning: ", message);
        }

        public static void LogError(object message)
        {
            Write("Error: ", message);
        }

        /// <summary>
        /// The exception with its stack down to the engine's reflective call.
        /// </summary>
        public static void LogException(Exception exception)
        {
            string text = exception.ToString();
            foreach (string engineFrame in new[] { "   at InvokeStub_", "   at System.Reflection." })
            {
                int cut = text.IndexOf(engineFrame, StringComparison.Ordinal);
                if (cut > 0)
                    text = text.Substring(0, cut).TrimEnd();
            }
            Write("Exception: ", text);
        }

        private static void Write(string prefix, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.Out.WriteLine(prefix + text.Replace("\r", "").Replace("\n", " | "));
        }
    }
}
