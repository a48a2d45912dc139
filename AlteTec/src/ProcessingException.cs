/*
 * Exception for message processing failures, such as malformed blob data. The protected
 * constructor supports runtime deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace AlteTec
{
	[Serializable]
	public class ProcessingException : Exception
	{
	    public ProcessingException()
		{
		}

		public ProcessingException( String aMessage )
			: base(aMessage)
		{
		}

		protected ProcessingException(SerializationInfo aInfo, StreamingContext aContext)
			: base(aInfo, aContext)
		{
		}
	}
}
