/*
 * Collects trace messages in memory, readable through TraceMessages, until Reset starts a new
 * buffer.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace Allador.Diagnostics
{
	public class CTraceRecorder : DefaultTraceListener
	{
		private StringBuilder m_sbTraceMessages = new StringBuilder();

		public string TraceMessages
		{
			get
			{
				return m_sbTraceMessages.ToString();
			}
		}

		public override void Write(string sMessage)
		{
			if(sMessage.StartsWith("TraceException") ||
				sMessage.StartsWith("TraceError") ||
				sMessage.StartsWith("TraceWarning") ||
				sMessage.StartsWith("TraceInfo"))
			{
				// Every field, level tag included, goes on its own CRLF line, followed by a dashed
				// separator; an exception thus takes four lines plus the separator.
				string[] saMessages = sMessage.Split('|');
				foreach(string msg in saMessages)
				{
					m_sbTraceMessages.Append(msg);
					m_sbTraceMessages.Append("\r\n");
				}
				m_sbTraceMessages.Append("--------------------------------------------------------------------------------------------\r\n");
			}
			else if(sMessage.StartsWith("TraceLine"))
			{
				string[] saMessages = sMessage.Split('|');
				if(saMessages.Length == 2)
				{
					m_sbTraceMessages.Append(saMessages[1]);
					m_sbTraceMessages.Append("\r\n");
				}
			}
			else if(sMessage.StartsWith("TraceText"))
			{
				string[] saMessages = sMessage.Split('|');
				if(saMessages.Length == 2)
				{
					m_sbTraceMessages.Append(saMessages[1]);
				}
			}
		}
		public void Reset()
		{
			m_sbTraceMessages = new StringBuilder();
		}
	}
}
