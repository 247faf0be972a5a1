/*
 * Writes CTrace messages to the DefaultTraceListener log file when OutputToLogfile is set: a
 * timestamped block for each tagged message, or a bare line for TraceLine. It can also turn traced
 * exceptions into thrown ones. Anything not written goes to the base listener as the raw piped
 * text, whether logging is off, the field count is wrong or the file cannot be opened.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Allador.Diagnostics
{
	public class CTraceListener : DefaultTraceListener
	{
		private bool m_bOutputToLogfile = false;
		/// <summary>
		/// When true, Write throws for each TraceException message except those tagged
		/// TraceExceptionNoRethrow, so the code that called Trace.Write receives an exception.
		/// </summary>
		private bool m_bReThrowExceptions = false;

		public bool OutputToLogfile
		{
			set
			{
				m_bOutputToLogfile = value;
			}
			get
			{
				return m_bOutputToLogfile;
			}
		}
		public bool ReThrowExceptions
		{
			set
			{
				m_bReThrowExceptions = value;
			}
			get
			{
				return m_bReThrowExceptions;
			}
		}


		public override void Write(string sMessage)
		{
			bool bRet = false;

			if(sMessage.StartsWith("TraceException"))
			{
				string[] saMessage = sMessage.Split('|');
				if((saMessage.Length == 4) &&
				   (OutputToLogfile))
				{
					bRet = WriteToLog(saMessage[0],
									  saMessage[1],
									  saMessage[2],
									  saMessage[3]);
				}

				// The throw comes after the log write, so the entry is kept, and the base listener
				// is skipped. The exception carries the message and command fields.
				if((ReThrowExceptions) && (!sMessage.StartsWith("TraceExceptionNoRethrow")))
				{
				    throw new Exception(saMessage[2] + "\n" + saMessage[3]);
				}
			}
			else if(sMessage.StartsWith("TraceError") ||
					sMessage.StartsWith("TraceWarning") ||
					sMessage.StartsWith("TraceInfo"))
			{
				string[] saMessage = sMessage.Split('|');
				if((saMessage.Length == 2) &&
				   (OutputToLogfile))
				{
					bRet = WriteToLog(saMessage[0],
									  String.Empty,
									  saMessage[1],
									  String.Empty);
				}
			}
			else if(sMessage.StartsWith("TraceLine"))
			{
				string[] saMessage = sMessage.Split('|');
				if((saMessage.Length == 2) &&
				   (OutputToLogfile))
				{
					bRet = WriteSingleLineToLog(saMessage[1]);
				}
			}

			if(!bRet)
			{
				base.Write(sMessage);
			}
		}

		private bool WriteToLog(string sTraceLevel,
								string sStackTrace,
								string sMessage,
								string sCommand)
		{
			bool bRet = false;

			StreamWriter sw = null;

			try
			{
				// LogFileName comes from DefaultTraceListener; if it is null or empty the
				// constructor throws, the catch swallows it, and Write falls back to the base
				// listener.
				sw = new StreamWriter(LogFileName, true);
				sw.WriteLine(System.DateTime.Now.ToString("G"));
				sw.WriteLine("Level: ");
				sw.WriteLine("   " + sTraceLevel);
				if(sStackTrace != String.Empty)
				{
					sw.WriteLine("StackTrace:");
					sw.WriteLine(sStackTrace);
				}
				if(sMessage != String.Empty)
				{
					sw.WriteLine("Message:");
					sw.WriteLine("   " + sMessage);
				}
				if(sCommand != String.Empty)
				{
					sw.WriteLine("Command:");
					sw.WriteLine("   " + sCommand);
				}
				sw.WriteLine("-----------------------------------------------------------------------------------------");
				bRet = true;
			}
			catch
			{
			}
			finally
			{
				if(sw != null)
				{
					sw.Flush();
					sw.Close();
				}
			}

			return bRet;
		}

		private bool WriteSingleLineToLog(string sMessage)
		{
			bool bRet = false;

			StreamWriter sw = null;

			try
			{
				// The file is opened in append mode on each call, so every line follows earlier
				// entries and the file is not held open between writes.
				sw = new StreamWriter(LogFileName, true);
				sw.WriteLine(sMessage);
				bRet = true;
			}
			catch
			{
			}
			finally
			{
				if(sw != null)
				{
					sw.Flush();
					sw.Close();
				}
			}
			return bRet;
		}
	}
}
