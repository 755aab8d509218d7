// Stand-in for the framework's log: each entry goes to Trace.
using System;
using System.Diagnostics;

namespace SmartAudio.Core
{
    public enum Severity
    {
        Verbose, DETAILED_TRACE = Verbose, Debug, Low,
        Info, Information = Info, Informational = Info,
        Warning, Warn = Warning,
        Error, ERROR = Error,
        Fatal
    }

    public static class SmartAudioLog
    {
        public static void Log(string source, Severity severity, string message)
        {
            Trace.WriteLine(string.Format("{0} [{1}] {2}: {3}", DateTime.Now.ToString("HH:mm:ss.fff"), severity, source, message));
        }

        public static void Log(string source, Severity severity, Exception exception)
        {
            Log(source, severity, exception == null ? "" : exception.ToString());
        }

        public static void Log(string source, Severity severity, string message, Exception exception)
        {
            Log(source, severity, message + (exception == null ? "" : ": " + exception));
        }
    }
}
