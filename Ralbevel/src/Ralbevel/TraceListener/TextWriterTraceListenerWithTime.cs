using System;
using System.Diagnostics;

namespace Ralbevel.TraceListener
{
    /// <summary>
    /// Text file trace listener that starts every line with the local time and flushes each line.
    /// </summary>
    public class TextWriterTraceListenerWithTime : TextWriterTraceListener
    {
        /// <summary>The file the most recently created listener writes.</summary>
        public static string LastTraceFile { get; private set; }

        public TextWriterTraceListenerWithTime(string fileName)
            : base(fileName)
        {
            LastTraceFile = fileName;
        }

        protected override void WriteIndent()
        {
            NeedIndent = false;
            Write(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff "));
            base.WriteIndent();
        }

        public override void WriteLine(string message)
        {
            base.WriteLine(message);
            Flush();
        }
    }
}
