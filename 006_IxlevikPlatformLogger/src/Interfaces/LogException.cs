/*
 * Method-only attribute that stores a message given at construction and exposes it read-only.
 */
using System;

namespace Ixlevik.Platform.Logger.Interfaces
{
	[AttributeUsage (AttributeTargets.Method)]
	public class LogException : Attribute
	{
		private string m_message;

		public LogException(string i_message)
		{
			m_message = i_message;
		}

		public string Message
		{
			get { return m_message; }
		}
	}
}
