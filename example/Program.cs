/*
 * Builds each listener before adding it: the log-file listener takes its path from the first
 * argument or a default name, and the event-log listener is initialized under one source name,
 * with only a console note if that fails. Once all four are in Trace.Listeners, each CTrace call
 * below reaches every one of them, and the recorder's kept text is printed last.
 */
using System;
using System.Diagnostics;

namespace Allador.Diagnostics.Example
{
	// The library's one short caller: joins the four listeners to Trace and traces through CTrace.
	internal static class Program
	{
		private static void Main(string[] args)
		{
			CTraceListener logListener = new CTraceListener();
			logListener.OutputToLogfile = true;
			logListener.LogFileName = (args.Length > 0) ? args[0] : "Allador.Diagnostics.Example.log";
			CEventLogTraceListener eventLogListener = new CEventLogTraceListener();
			if(!eventLogListener.Initialize("AlladorExample"))
			{
				Console.WriteLine("The event log could not be opened; its messages go to the default listener.");
			}
			CTraceRecorder recorder = new CTraceRecorder();
			Trace.Listeners.Add(new CConsoleTraceListener());
			Trace.Listeners.Add(logListener);
			Trace.Listeners.Add(eventLogListener);
			Trace.Listeners.Add(recorder);

			CTrace.TraceError("The settings file is missing.");
			CTrace.TraceWarning("Falling back to the default settings.");
			CTrace.TraceInfo("Started.");
			CTrace.TraceLine("One plain line.");
			try
			{
				int.Parse("not a number");
			}
			catch(FormatException ex)
			{
				CTrace.TraceException(ex, "int.Parse(\"not a number\")");
			}

			Console.WriteLine();
			Console.WriteLine("Recorded:");
			Console.Write(recorder.TraceMessages);
		}
	}
}
