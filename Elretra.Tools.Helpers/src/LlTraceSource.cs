using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Elretra.Tools.Helpers
{
    /// <summary>
    /// Trace source of the service parts; InitLoggingFromAppData sends it to a log file under the
    /// user's application-data folder.
    /// </summary>
    public class LlTraceSource : TraceSource
    {
        // One listener per log file, so several sources of one process share the open file.
        private static readonly Dictionary<string, TraceListener> FileListeners = new Dictionary<string, TraceListener>();

        public LlTraceSource(string name) : base(name, SourceLevels.All)
        {
        }

        /// <summary>
        /// The path is relative to the application-data folder and written with '\'; it is mapped
        /// to this system's separator.
        /// </summary>
        public void InitLoggingFromAppData(string relativePath)
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                relativePath.Replace('\\', Path.DirectorySeparatorChar));
            lock (FileListeners)
            {
                if (!FileListeners.TryGetValue(path, out TraceListener listener))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    listener = new TextWriterTraceListener(path) { TraceOutputOptions = TraceOptions.DateTime };
                    FileListeners.Add(path, listener);
                }
                Listeners.Add(listener);
            }
            Trace.AutoFlush = true;
        }

        /// <summary>
        /// Written out here: Mono's TraceSource.TraceInformation(string) reaches no listener.
        /// </summary>
        public new void TraceInformation(string message)
        {
            TraceEvent(TraceEventType.Information, 0, message);
        }

        public void TraceVerbose(string message)
        {
            TraceEvent(TraceEventType.Verbose, 0, message);
        }

        public void TraceError(string message)
        {
            TraceEvent(TraceEventType.Error, 0, message);
        }

        public void TraceCaller(string message, string caller)
        {
            TraceCaller(TraceEventType.Information, message, caller);
        }

        public void TraceCaller(TraceEventType eventType, string message, string caller)
        {
            TraceEvent(eventType, 0, caller + ": " + message);
        }

        public void TraceException(Exception exception, string caller)
        {
            TraceEvent(TraceEventType.Error, 0, caller + ": " + exception);
        }
    }
}
