using System;
using System.Runtime.Serialization;

namespace DraroZo.Services
{
	/// <summary>
	/// Exception thrown when a call is made to a service that has not yet
	/// been initialized.
	/// </summary>
	[Serializable]
	public class ServiceUnavailableException : Exception
	{
		public ServiceUnavailableException()
		{
		}

		public ServiceUnavailableException(string message) : base(message)
		{
		}

		public ServiceUnavailableException(string message, Exception inner) : base(message, inner)
		{
		}
		
		protected ServiceUnavailableException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
