using System;
using System.Diagnostics;

namespace Cef.Desktop.Service
{
    public class LoggingService
    {
        /// <summary>
        /// Writes the error to the trace listeners (the debugger's output by default).
        /// </summary>
        public void Error(Exception ex)
        {
            Trace.TraceError(ex.ToString());
        }
    }
}
