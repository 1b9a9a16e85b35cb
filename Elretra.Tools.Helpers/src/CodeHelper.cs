using System;

namespace Elretra.Tools.Helpers
{
    public static class CodeHelper
    {
        /// <summary>
        /// Runs the action; an exception is logged under the caller's name and not passed on.
        /// </summary>
        public static void trycatch(LlTraceSource ts, Action action, string caller)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                ts?.TraceException(e, caller);
            }
        }

        /// <summary>
        /// Cleans a path given as a service parameter: a quoted path that ends in '\' arrives with
        /// a stray '"' (the '\"' is read as an escaped quote), so quotes and outer blanks go.
        /// </summary>
        public static string FixPathParameter(string path)
        {
            return path?.Replace("\"", string.Empty).Trim();
        }
    }
}
