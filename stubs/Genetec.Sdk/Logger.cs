// Stand-in for the host system's SDK logger: writes each line, with its level and class, to
// System.Diagnostics.Trace. Not the host's code.
using System;
using System.Diagnostics;

namespace Genetec.Sdk.Diagnostics.Logging.Core
{
    public sealed class Logger : IDisposable
    {
        private readonly string className;

        private Logger(string className)
        {
            this.className = className;
        }

        public static Logger CreateClassLogger(Type type)
        {
            return new Logger(type.FullName);
        }

        public void TraceDebug(string message) => Write("Debug", message);

        public void TraceInformation(string message) => Write("Information", message);

        public void TraceWarning(string message) => Write("Warning", message);

        public void TraceError(string message) => Write("Error", message);

        public void Dispose()
        {
            Trace.Flush();
        }

        private void Write(string level, string message)
        {
            Trace.WriteLine($"{DateTime.UtcNow:O} {level} {className}: {message}");
        }
    }
}
