using System.Diagnostics;

namespace NorraTix.Diagnostics
{
    /// <summary>
    /// Writes the library's trace lines through System.Diagnostics tracing, so they reach every
    /// listener in Trace.Listeners.
    /// </summary>
    internal static class XTrace
    {
        /// <summary>
        /// Writes one line made of the event type, the source and the message under the category.
        /// </summary>
        public static void WriteLine(TraceEventCache eventCache, object source, TraceEventType eventType, int id, string message, string category)
        {
            Trace.WriteLine(string.Format("{0} {1} ({2}): {3}", eventType, id, source, message), category);
        }
    }
}
