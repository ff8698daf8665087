using System;
using System.Runtime.Serialization;

namespace ELBELIA.Devices.HM800
{
	/// <summary>
	///     Represents the exception that is thrown when there a major issue with the named pipe message provider.
	/// </summary>
	[Serializable]
	public class HM800MessageProviderException : Exception
	{
		/// <summary>
		///     Initializes a new instance of the <see cref="HM800MessageProviderException" /> class.
		/// </summary>
		public HM800MessageProviderException()
		{
		}

		/// <summary>
		///     Initializes a new instance of the <see cref="HM800MessageProviderException" /> class.
		/// </summary>
		/// <param name="message"></param>
		public HM800MessageProviderException(string message)
			: base(message)
		{
		}

		/// <summary>
		///     Initializes a new instance of the <see cref="HM800MessageProviderException" /> class.
		/// </summary>
		/// <param name="message"></param>
		/// <param name="innerException"></param>
		public HM800MessageProviderException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		///     Initializes a new instance of the <see cref="HM800MessageProviderException" /> class.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected HM800MessageProviderException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
