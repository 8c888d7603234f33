/*
 * A log message pairs text with an Info, Warning or Error type.
 */
using UnityEngine;


namespace InControl
{
	public struct LogMessage
	{
		public string text;
		public LogMessageType type;
	}


	public enum LogMessageType
	{
		Info,
		Warning,
		Error
	}
}
