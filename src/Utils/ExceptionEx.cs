using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;

namespace Quarelix.Core.Utils
{
    /// <summary>When GetAllMessages appends the stack trace to its report.</summary>
    public enum AppendStackTrace
    {
        No,
        Yes,
        YesIfUnknown
    }

    public static class ExceptionEx
    {
        /// <summary>
        /// True for an exception that the program raises on purpose to tell the user of bad input,
        /// such as the ArgumentException of CLArgs. Any other exception is unexpected.
        /// </summary>
        public static bool IsKnownException(Exception ex)
        {
            return ex != null && ex.GetType() == typeof(ArgumentException);
        }

        /// <summary>
        /// The message of the exception and of each inner exception, one a line, followed by the stack trace
        /// when appendStackTrace asks for it.
        /// </summary>
        /// <param name="includeTypeNames">True to write each exception's type name before its message.</param>
        /// <param name="appendStackTrace">YesIfUnknown appends the stack trace only when IsKnownException is false.</param>
        /// <param name="includeInnerExceptions">False to report the outermost exception alone.</param>
        /// <param name="callingThreadStackTrace">Appended with the stack trace, from startFrameIndex on, when given.</param>
        public static string GetAllMessages(this Exception ex, bool includeTypeNames = true, AppendStackTrace appendStackTrace = AppendStackTrace.YesIfUnknown,
            bool includeInnerExceptions = true, StackTrace callingThreadStackTrace = null, int startFrameIndex = 0)
        {
            StringBuilder sb = new StringBuilder();
            for (Exception e = ex; e != null; e = includeInnerExceptions ? e.InnerException : null)
            {
                if (sb.Length > 0)
                    sb.AppendLine();
                if (includeTypeNames)
                    sb.Append(e.GetType().FullName).Append(": ");
                sb.Append(e.Message);
            }

            bool append = appendStackTrace == AppendStackTrace.Yes || (appendStackTrace == AppendStackTrace.YesIfUnknown && !IsKnownException(ex));
            if (!append || ex == null)
                return sb.ToString();

            sb.AppendLine().AppendLine().Append("Stack trace:");
            for (Exception e = ex; e != null; e = includeInnerExceptions ? e.InnerException : null)
            {
                if (!String.IsNullOrEmpty(e.StackTrace))
                    sb.AppendLine().Append(e.StackTrace);
            }

            StackFrame[] frames = callingThreadStackTrace == null ? null : callingThreadStackTrace.GetFrames();
            if (frames != null && startFrameIndex < frames.Length)
            {
                sb.AppendLine().AppendLine().Append("Calling thread:");
                for (int i = Math.Max(startFrameIndex, 0); i < frames.Length; i++)
                {
                    MethodBase m = frames[i].GetMethod();
                    sb.AppendLine().Append("   at ").Append(m == null ? "?" : m.DeclaringType + "." + m.Name);
                    if (frames[i].GetFileName() != null)
                        sb.Append(" in ").Append(frames[i].GetFileName()).Append(":line ").Append(frames[i].GetFileLineNumber());
                }
            }
            return sb.ToString();
        }
    }
}
