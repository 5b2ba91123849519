/*
 * BadNameException carries no data; BadFieldException keeps caller-supplied text in CustomMessage,
 * not in the base Message.
 */
using System;

namespace EvvaRex.DB_Manager
{
	public class BadNameException : Exception
	{
		public BadNameException()
		{
		}
	}

	public class BadFieldException : Exception
	{
		private string m_CustomMessage = string.Empty;

		public BadFieldException(string msg)
		{
			CustomMessage = msg;
		}

		public string CustomMessage
		{
			get
			{
				return m_CustomMessage;
			}
			set
			{
				m_CustomMessage = value;
			}
		}
	}
}
