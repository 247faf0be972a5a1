/*
 * Formats each trace call as a pipe-delimited string with the level tag first and passes it to
 * Trace.Write, where the listeners split it again and route it by tag prefix. Pipes inside fields
 * become '-', so an exception message always splits into four fields and the other levels into
 * two.
 */
using System;
using System.Diagnostics;
namespace Allador.Diagnostics
{
	public static class CTrace
	{
		public static void TraceException(System.Exception exception)
		{
			// StackTrace is null for an exception that was never thrown; empty text keeps the
			// Replace call from failing.
			TraceException(exception.StackTrace ?? String.Empty, exception.Message, String.Empty);
		}
		public static void TraceException(System.Exception exception, string sCommand)
		{
			TraceException(exception.StackTrace ?? String.Empty, exception.Message, sCommand);
		}

		public static void TraceException(string sStackTrace, string sErrorMessage, string sCommand)
		{
			Trace.Write("TraceException|" + sStackTrace.Replace('|', '-') + "|" + sErrorMessage.Replace('|', '-') + "|" + sCommand.Replace('|', '-'));
		}
		/// <summary>
		/// The tag still starts with TraceException, so listeners handle it as an exception;
		/// CTraceListener checks the full tag to skip its rethrow.
		/// </summary>
		public static void TraceExceptionNoRethrow(string sStackTrace, string sErrorMessage, string sCommand)
		{
			Trace.Write("TraceExceptionNoRethrow|" + sStackTrace.Replace('|', '-') + "|" + sErrorMessage.Replace('|', '-') + "|" + sCommand.Replace('|', '-'));
		}

		public static void TraceError(string sErrorMessage)
		{
			Trace.Write("TraceError|" + sErrorMessage.Replace('|', '-'));
		}
		public static void TraceWarning(string sErrorMessage)
		{
			Trace.Write("TraceWarning|" + sErrorMessage.Replace('|', '-'));
		}
		public static void TraceInfo(string sMessage)
		{
			Trace.Write("TraceInfo|" + sMessage.Replace('|', '-'));
		}
		public static void TraceLine(string sMessage)
		{
			// The tag is TraceLineEOL; listeners test only the TraceLine prefix, so it still
			// matches.
			Trace.Write("TraceLineEOL|" + sMessage.Replace('|', '-'));
		}
		public static void TraceText(string sMessage)
		{
			Trace.Write("TraceText|" + sMessage.Replace('|', '-'));
		}
    public static void TraceDebug(string sMessage)
    {
      Trace.Write("TraceDebug|" + sMessage.Replace('|', '-'));
    }
    public static void TraceException(System.Exception exception, object parent, string sCommand="")
	  {
		  Trace.Write(new object[] { "TraceException|" + (exception.StackTrace ?? String.Empty).Replace('|', '-') + "|" + exception.Message.Replace('|', '-') + "|" + sCommand.Replace('|', '-'), parent });
	  }
   }
}
