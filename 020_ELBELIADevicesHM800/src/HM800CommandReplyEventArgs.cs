using System;

namespace ELBELIA.Devices.HM800
{
	/// <summary>
	///     EventArgs Class containing the reply from a HM800 command
	/// </summary>
	public class HM800CommandReplyEventArgs : EventArgs
	{

		#region Declarations

		private readonly CanData _canData;
		private readonly byte[] _data;

		#endregion

		#region Constructors

		public HM800CommandReplyEventArgs(CanData canData)
		{
			_canData = canData;
			_data = canData.Data;
			// The sender from CanData is the module address.
			Address = _canData.Sender;
		}

		/// <summary>
		/// 	This only retains a sequence number in for compatibility with older programming.
		/// </summary>
		/// <param name="commandId"></param>
		/// <param name="moduleAddress"></param>
		/// <param name="data"></param>
		[Obsolete]
		public HM800CommandReplyEventArgs(byte commandId, byte moduleAddress, byte[] data) : this(commandId, moduleAddress, moduleAddress, data)
		{
		}

		/// <summary>
		///     Constructor used to create the EventArgs container
		/// </summary>
		/// <param name="commandId">Command Reply that was sent</param>
		/// <param name="moduleAddress">Module Address that responded to the command</param>
		/// <param name="sequenceNumber">Sequence Number of the outgoing request.</param>
		/// <param name="data">Returned / received Data Block</param>
		[Obsolete]
		public HM800CommandReplyEventArgs(byte commandId, byte moduleAddress, byte sequenceNumber, byte[] data)
		{
			_canData = new CanData(commandId, sequenceNumber, moduleAddress, 0, data);
			Address = moduleAddress;
			_data = data;
		}

		#endregion

		#region Properties

		/// <summary>
		///     Gets the module address that responded.
		/// </summary>
		public byte Address { get; private set; }

		/// <summary>
		///     Gets the Command Reply Code
		/// </summary>
		public short CommandId
		{
			get { return CanData.GetUniversalCommandId(); }
		}

		public CanData CanData
		{
			get { return _canData; }
		}

		#endregion

		#region Methods

		/// <summary>
		///     Gets a copy of data provided with the command response.
		/// </summary>
		/// <returns></returns>
		public byte[] GetData()
		{
			// Returns a copy, so callers cannot change the stored reply bytes. A null payload
			// stays null.
			return _data == null ? null : (byte[]) _data.Clone();
		}
		#endregion
	}
}
