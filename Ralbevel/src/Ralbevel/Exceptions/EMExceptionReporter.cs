/*
 * Logs an exception's full text as a Critical event on the application's trace source.
 */
using System;
using System.Diagnostics;
using Ralbevel.ApplicationUtils;

namespace Ralbevel.Exceptions
{
    /// <summary>Reports an unhandled exception to the application's trace.</summary>
    public class EMExceptionReporter
    {
        public EMExceptionReporter(Exception exception)
        {
            AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Critical, 0, $"Unhandled exception: {exception}");
            // Flushed at once so that the entry is written before the process may end.
            AppHelper.Instance.Tracer.Flush();
        }
    }
}
