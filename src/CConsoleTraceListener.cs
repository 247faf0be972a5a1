/*
 * Echoes exceptions, errors and warnings to the console one pipe-separated field per line, the
 * level tag included; any other message goes to the base console listener unchanged.
 */
using System;
using System.Diagnostics;
namespace Allador.Diagnostics
{
	// This listener writes all trace messages to the console
	public class CConsoleTraceListener : ConsoleTraceListener
	{
		public override void Write(string message)
		{
			if (message.StartsWith("TraceException") ||
				message.StartsWith("TraceError") ||
				message.StartsWith("TraceWarning"))
			{
				string[] saMessages = message.Split('|');
				foreach (string sMessage in saMessages)
				{
					Console.WriteLine(sMessage);
				}
			}
			else
			{
				base.Write(message);
			}
		}
	}
}
