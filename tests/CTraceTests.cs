/*
 * Exercises CTrace and its listeners by adding a listener to the global Trace.Listeners for the
 * span of one action, tracing, and then checking what came out: the recorder's text, log-file
 * lines, console output, Mono's local event log, or raw calls captured by CCapture. The captured
 * calls show the form CTrace hands to listeners: a level tag, then fields joined by '|', with any
 * '|' inside a field turned into '-'. Event-log tests point MONO_EVENTLOG_TYPE at a fresh temp
 * folder, so each one starts from an empty log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

// Trace.Listeners is one global list, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Allador.Diagnostics.Tests
{
	public class CTraceTests
	{
		/// <summary>
		/// In the recorder's text, each tagged entry ends with this line of 92 dashes plus CRLF.
		/// </summary>
		private static readonly string s_sRecorderLine = new string('-', 92) + "\r\n";
		/// <summary>
		/// This is the log file's entry separator, 89 dashes, compared as a whole line because
		/// File.ReadAllLines strips the line break.
		/// </summary>
		private static readonly string s_sLogLine = new string('-', 89);

		// Keeps what reaches Write(string) and Write(object), as a caller's own listener would.
		private class CCapture : TraceListener
		{
			/// <summary>
			/// Holds plain strings and, for exception-with-parent traces, the object array given to
			/// Write(object), in arrival order.
			/// </summary>
			public readonly List<object> Received = new List<object>();
			public override void Write(object o) { Received.Add(o); }
			public override void Write(string sMessage) { Received.Add(sMessage); }
			public override void WriteLine(string sMessage) { Received.Add(sMessage); }
		}

		// Adds the listener to Trace.Listeners while the action runs, and always removes it.
		private static T Listen<T>(T listener, Action trace) where T : TraceListener
		{
			Trace.Listeners.Add(listener);
			try
			{
				trace();
			}
			finally
			{
				Trace.Listeners.Remove(listener);
			}
			// Returning the listener lets a test add it and read it back in one expression.
			return listener;
		}

		/// <summary>
		/// The exception is thrown and caught so that it gets a real StackTrace, which the tests
		/// compare against the traced text.
		/// </summary>
		private static Exception Thrown(string sMessage)
		{
			try
			{
				throw new InvalidOperationException(sMessage);
			}
			catch(Exception ex)
			{
				return ex;
			}
		}

		private static string NewTempFolder()
		{
			// Each call gets a GUID-named folder, so no event-log entries are left over from an
			// earlier run.
			return Path.Combine(Path.GetTempPath(), "allador-" + Guid.NewGuid().ToString("N"));
		}

		[Fact]
		public void RecorderKeepsTaggedMessagesAndResetEmptiesIt()
		{
			CTraceRecorder recorder = Listen(new CTraceRecorder(), () =>
			{
				CTrace.TraceError("e");
				CTrace.TraceWarning("w");
				CTrace.TraceInfo("i");
				CTrace.TraceLine("line");
				CTrace.TraceText("a");
				CTrace.TraceText("b");
				CTrace.TraceDebug("d");
			});
			// Error, warning and info entries each hold the level name, the message and a dash
			// line. TraceLine adds only CRLF and TraceText adds nothing, so "a" and "b" join as
			// "ab". TraceDebug leaves nothing in the recorder.
			Assert.Equal("TraceError\r\ne\r\n" + s_sRecorderLine +
						 "TraceWarning\r\nw\r\n" + s_sRecorderLine +
						 "TraceInfo\r\ni\r\n" + s_sRecorderLine +
						 "line\r\nab", recorder.TraceMessages);
			// After Reset the kept text is the empty string, not null.
			recorder.Reset();
			Assert.Equal(String.Empty, recorder.TraceMessages);
		}

		[Fact]
		public void LogListenerWritesEntriesAndLinesToLogFile()
		{
			string sLog = Path.GetTempFileName();
			CTraceListener listener = new CTraceListener { OutputToLogfile = true, LogFileName = sLog };
			Listen(listener, () =>
			{
				CTrace.TraceException("stack", "msg", "cmd");
				CTrace.TraceError("err");
				CTrace.TraceLine("plain");
			});
			// Indices 0 and 10 are not checked. The exception entry fills indices 1 to 9, with
			// each label followed by its value: the stack trace unindented, the message and
			// command indented by three spaces. The plain line comes last, as written.
			string[] saLines = File.ReadAllLines(sLog);
			File.Delete(sLog);
			Assert.Equal(new[] { "Level: ", "   TraceException", "StackTrace:", "stack", "Message:", "   msg",
								 "Command:", "   cmd", s_sLogLine }, saLines.Skip(1).Take(9));
			Assert.Equal(new[] { "Level: ", "   TraceError", "Message:", "   err", s_sLogLine, "plain" },
						 saLines.Skip(11));
		}

		[Fact]
		public void LogListenerRethrowsAfterLoggingButNotForNoRethrow()
		{
			string sLog = Path.GetTempFileName();
			CTraceListener listener = new CTraceListener { OutputToLogfile = true, LogFileName = sLog, ReThrowExceptions = true };
			Listen(listener, () =>
			{
				// With ReThrowExceptions set, TraceException throws a plain Exception whose
				// message is the message and command joined by "\n". The entry is already in the
				// file when it throws.
				Exception ex = Assert.Throws<Exception>(() => CTrace.TraceException("stack", "msg", "cmd"));
				Assert.Equal("msg\ncmd", ex.Message);
				Assert.Contains("   msg", File.ReadAllText(sLog));
				// The NoRethrow variant is logged under its own level name and does not throw,
				// even with ReThrowExceptions on.
				CTrace.TraceExceptionNoRethrow("stack2", "msg2", "cmd2");
			});
			string sText = File.ReadAllText(sLog);
			File.Delete(sLog);
			Assert.Contains("   TraceExceptionNoRethrow", sText);
			Assert.Contains("   msg2", sText);
		}

		[Fact]
		public void ConsoleListenerSplitsErrorLevelMessagesOnly()
		{
			StringWriter writer = new StringWriter();
			TextWriter original = Console.Out;
			// Console.Out is process-wide, so it is redirected to a StringWriter and restored in
			// finally.
			Console.SetOut(writer);
			try
			{
				Listen(new CConsoleTraceListener(), () =>
				{
					CTrace.TraceError("e");
					CTrace.TraceWarning("w");
					CTrace.TraceException("s", "m", "c");
					CTrace.TraceInfo("i");
				});
			}
			finally
			{
				Console.SetOut(original);
			}
			string n = Environment.NewLine;
			// Error, warning and exception messages are split into one line per field. The info
			// message reaches the console still in its raw "TraceInfo|i" form, with no line break.
			Assert.Equal("TraceError" + n + "e" + n + "TraceWarning" + n + "w" + n +
						 "TraceException" + n + "s" + n + "m" + n + "c" + n + "TraceInfo|i", writer.ToString());
		}

		[Fact]
		public void EventLogListenerWritesEntriesWithTheirType()
		{
			// Mono reads MONO_EVENTLOG_TYPE to pick its event-log store, and "local:" plus a
			// folder keeps the entries as files there.
			Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + NewTempFolder());
			CEventLogTraceListener listener = new CEventLogTraceListener();
			Assert.True(listener.Initialize("AlladorTest"));
			Listen(listener, () =>
			{
				CTrace.TraceWarning("w");
				CTrace.TraceError("e");
				CTrace.TraceException("s", "m", "c");
				CTrace.TraceInfo("i");
				CTrace.TraceLine("l");
			});
			string n = Environment.NewLine;
			// The source "AlladorTest" writes to the log "AlladorTestLog". Exceptions map to
			// Error, while info and TraceLine both map to Information with the same message
			// layout.
			Assert.Equal(new[]
			{
				"Warning:Message:" + n + "   w" + n,
				"Error:Message:" + n + "   e" + n,
				"Error:StackTrace:" + n + "s" + n + "Message:" + n + "   m" + n + "Command:" + n + "   c" + n,
				"Information:Message:" + n + "   i" + n,
				"Information:Message:" + n + "   l" + n,
			}, new EventLog("AlladorTestLog").Entries.Cast<EventLogEntry>().Select(e => e.EntryType + ":" + e.Message));
		}

		[Fact]
		public void ExceptionWithParentReachesWriteObject()
		{
			object parent = new object();
			Exception ex = Thrown("boom");
			// An exception traced with a parent object arrives as one Write(object) call carrying
			// an array of the tagged text and the parent.
			CCapture capture = Listen(new CCapture(), () => CTrace.TraceException(ex, parent, "cmd"));
			object[] oa = Assert.IsType<object[]>(Assert.Single(capture.Received));
			Assert.Equal(new object[] { "TraceException|" + ex.StackTrace + "|boom|cmd", parent }, oa);

			// An exception that was made but never thrown has no stack trace; it is still traced.
			Exception unthrown = new InvalidOperationException("never thrown");
			capture = Listen(new CCapture(), () =>
			{
				CTrace.TraceException(unthrown);
				CTrace.TraceException(unthrown, "cmd");
				CTrace.TraceException(unthrown, parent);
			});
			// A missing command leaves the last field empty, so the text ends with '|'. With a
			// parent, the same text sits in the array's first slot.
			Assert.Equal(new object[] { "TraceException||never thrown|", "TraceException||never thrown|cmd" }, capture.Received.Take(2));
			Assert.Equal(new object[] { "TraceException||never thrown|", parent }, capture.Received[2]);
		}

		[Fact]
		public void SeparatorInsideAFieldArrivesAsDash()
		{
			Exception ex = Thrown("m|2");
			CCapture capture = Listen(new CCapture(), () =>
			{
				CTrace.TraceException(ex, "c|3");
				CTrace.TraceExceptionNoRethrow("s|1", "m|2", "c|3");
				CTrace.TraceError("a|b");
				CTrace.TraceWarning("a|b");
				CTrace.TraceInfo("a|b");
				CTrace.TraceLine("a|b");
				CTrace.TraceText("a|b");
				CTrace.TraceDebug("a|b");
				CTrace.TraceException(Thrown("x|y"), new object());
			});
			// TraceLine is tagged TraceLineEOL. Every field, stack trace and command included, has
			// '|' turned into '-', while the separators between fields stay.
			Assert.Equal(new object[]
			{
				"TraceException|" + ex.StackTrace + "|m-2|c-3",
				"TraceExceptionNoRethrow|s-1|m-2|c-3",
				"TraceError|a-b", "TraceWarning|a-b", "TraceInfo|a-b", "TraceLineEOL|a-b", "TraceText|a-b", "TraceDebug|a-b",
			}, capture.Received.Take(8));
			// The message "x|y" is escaped to "x-y" inside the array's first element, and the
			// empty command leaves the trailing '|'.
			Assert.EndsWith("|x-y|", (string)((object[])capture.Received[8])[0]);
		}

		[Fact]
		public void LogListenerWithoutLogfileOutputPassesMessagesToDefaultListener()
		{
			string sLog = Path.GetTempFileName();
			CTraceListener listener = new CTraceListener { LogFileName = sLog };
			Listen(listener, () =>
			{
				CTrace.TraceError("err");
				CTrace.TraceException("s", "m", "c");
				CTrace.TraceLine("plain");
			});
			string sText = File.ReadAllText(sLog);
			File.Delete(sLog);
			// Without OutputToLogfile no entry layout is applied, and the raw tagged texts land in
			// LogFileName back to back, with no line breaks.
			Assert.Equal("TraceError|errTraceException|s|m|cTraceLineEOL|plain", sText);
		}

		[Fact]
		public void EventLogListenerWritesNothingUninitializedAfterFailureOrForText()
		{
			Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + NewTempFolder());
			string sLog = Path.GetTempFileName();
			CEventLogTraceListener never = new CEventLogTraceListener { LogFileName = sLog };
			CEventLogTraceListener failed = new CEventLogTraceListener { LogFileName = sLog };
			// An empty source name makes Initialize return false.
			Assert.False(failed.Initialize(String.Empty));
			CEventLogTraceListener ready = new CEventLogTraceListener { LogFileName = sLog };
			Assert.True(ready.Initialize("AlladorQuiet"));
			// Even when initialized, this listener sends TraceText to the file and not to the
			// event log.
			Listen(ready, () => CTrace.TraceText("t"));
			// The two listeners are nested so both are registered for one TraceError, and each
			// passes it to the file, which gives the two "TraceError|e" copies.
			Listen(never, () => Listen(failed, () => CTrace.TraceError("e")));
			string sText = File.ReadAllText(sLog);
			File.Delete(sLog);
			Assert.Equal("TraceText|tTraceError|eTraceError|e", sText);
			// None of the three listeners put an entry in the event log.
			Assert.Empty(new EventLog("AlladorQuietLog").Entries);
		}
	}
}
