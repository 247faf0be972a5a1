/*
 * Sends pipe-delimited CTrace messages to a Windows event log once Initialize has bound a source.
 * Until then, or when a message has the wrong number of fields or the write fails, the raw text
 * goes to the base listener. Exceptions carry four fields and the other tagged levels two. The
 * level tag picks the entry type, and the remaining non-empty fields become labelled sections of
 * the entry text.
 */
using System;
using System.Diagnostics;
using System.Security.Permissions;
using System.Text;

namespace Allador.Diagnostics
{
	public class CEventLogTraceListener : DefaultTraceListener
	{
		/// <summary>
		/// Null until Initialize succeeds; every write path checks it and falls back to the base
		/// listener while it is null.
		/// </summary>
		private EventLog m_eventLog = null;

		public bool Initialize(string sEventSourceName)
		{
			try
			{
				EventLog eventLog = new EventLog();
				if(!EventLog.SourceExists(sEventSourceName))
				{
					// The log is named after the source with a Log suffix; creating a source
					// usually needs administrative rights, so a failure here lands in the catch
					// below.
					EventLog.CreateEventSource(sEventSourceName, sEventSourceName + "Log");
				}
				eventLog.Source = sEventSourceName;
				eventLog.Log = sEventSourceName + "Log";
				m_eventLog = eventLog;
			}
			catch(Exception ex)
			{
				// Tracing the failure leaves the listener usable, but only through the base
				// listener, and Initialize returns false.
				CTrace.TraceException(ex);
				m_eventLog = null;
			}
			return (m_eventLog != null);
		}

		public override void Write(string sMessage)
		{
			bool bRet = false;

			if(sMessage.StartsWith("TraceException"))
			{
				string[] saMessage = sMessage.Split('|');
				if((m_eventLog != null) && (saMessage.Length == 4))
				{
					bRet = WriteEventLogEntry(saMessage[0],
											  saMessage[1],
											  saMessage[2],
											  saMessage[3]);
				}
			}
			else if(sMessage.StartsWith("TraceError") ||
					sMessage.StartsWith("TraceWarning") ||
					sMessage.StartsWith("TraceInfo"))
			{
				string[] saMessage = sMessage.Split('|');
				if((m_eventLog != null) && (saMessage.Length == 2))
				{
					bRet = WriteEventLogEntry(saMessage[0],
											  String.Empty,
											  saMessage[1],
											  String.Empty);
				}
			}
			else if(sMessage.StartsWith("TraceLine"))
			{
				string[] saMessage = sMessage.Split('|');
				if((m_eventLog != null) && (saMessage.Length == 2))
				{
					bRet = WriteEventLogEntry(saMessage[0],
											  String.Empty,
											  saMessage[1],
											  String.Empty);
				}
			}
			if(!bRet)
			{
				base.Write(sMessage);
			}
		}

		private bool WriteEventLogEntry(string sTraceLevel,
										string sStackTrace,
										string sMessage,
										string sCommand)
		{
			bool bRet = false;
			try
			{
				if(m_eventLog != null)
				{
					// TraceException and TraceError map to Error, TraceWarning to Warning, and
					// anything else, such as TraceInfo or TraceLineEOL, to Information.
					EventLogEntryType t = EventLogEntryType.Information;
					if((sTraceLevel == "TraceException") ||
						(sTraceLevel == "TraceError"))
					{
						t = EventLogEntryType.Error;
					}
					else if(sTraceLevel == "TraceWarning")
					{
						t = EventLogEntryType.Warning;
					}
					StringBuilder sb = new StringBuilder();
					if(sStackTrace != String.Empty)
					{
						sb.AppendLine("StackTrace:");
						sb.AppendLine(sStackTrace);
					}
					if(sMessage != String.Empty)
					{
						sb.AppendLine("Message:");
						sb.AppendLine("   " + sMessage);
					}
					if(sCommand != String.Empty)
					{
						sb.AppendLine("Command:");
						sb.AppendLine("   " + sCommand);
					}
					m_eventLog.WriteEntry(sb.ToString(), t);
					bRet = true;
				}
			}
			catch
			{
				bRet = false;
			}

			return bRet;
		}
	}
}
