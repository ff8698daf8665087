using System;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.HM800.Properties;

namespace ELBELIA.Devices.HM800.Modules
{
	/// <summary>
	/// A class for handling reading of toggle weight from the generic command handler value.
	/// </summary>
	/// <remarks>
	/// This exists because analog weight is in the command handler as a uint[] in order to provide for
	/// capturing the average module communications delay (and module name). It also provides for getting
	/// the analog weight off of the 'streaming' status command, or using the polling command.
	/// </remarks>
	public class AnalogWeightPoller : CommandDevicePropertyPoller
	{
		/// <summary>
		/// Holds the rate actually sent to the module at enable time, so Disable knows whether
		/// streaming must be turned off even if StreamingRate changed since.
		/// </summary>
		private DspStreamingRate _enabledStreamingRate;
		private DspModule _module;
		private bool _streaming;

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="AnalogWeightPoller"/> class
		/// </summary>
		/// <param name="commandFunction">The function to use to get the weight out of the status.</param>
		public AnalogWeightPoller(Func<IDeviceCommandResult> commandFunction)
			: base(commandFunction, @"Weight")
		{
			if (commandFunction == null)
			{
				throw new ArgumentNullException(@"commandFunction");
			}

			// Default rate; Enable only starts streaming when this is not Off.
			StreamingRate = DspStreamingRate.TwoHertz;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the streaming rate to use when polling.
		/// </summary>
		public DspStreamingRate StreamingRate { get; set; }

		#endregion

		#region Public Methods

		/// <summary>
		/// This method disables the polling of the associated device.
		/// </summary>
		public override void Disable()
		{
			lock (Lock)
			{
				if (_streaming)
				{
					if (_enabledStreamingRate != DspStreamingRate.Off)
					{
						// Waits up to 5000 ms. If the module does not confirm, the recorded rate
						// stays set, but polling is still marked disabled below.
						var result = CommandHandler.WaitOnResult(_module.DisableWeightStreaming(null), false, 5000);
						if (result == CommandHandlerWaitResult.Success)
						{
							// Disable locally
							_enabledStreamingRate = DspStreamingRate.Off;
						}

						// Signals the wait handle after clearing the flag so a waiting poll cycle
						// wakes and sees polling is off.
						PollingEnabled = false;

						// Start the next polling operation
						InternalWaitHandle.Set();
					}
					else
					{
						PollingEnabled = false;
					}
				}
				else
				{
					PollingEnabled = false;
				}
			}
		}

		/// <summary>
		/// Enables the polling of the associated device property.
		/// </summary>
		public override void Enable()
		{
			lock (Lock)
			{
				// Repeated Enable calls are ignored, so streaming is never requested twice.
				if (PollingEnabled)
				{
					return;
				}

				// Reset before enabling so a signal left from an earlier Disable does not end the
				// new cycle at once.
				InternalWaitHandle.Reset();
				PollingEnabled = true;

				if (_streaming)
				{
					// The StreamingRate property can't be changed until disabled, so this value will hold it in place
					// until disabled
					_enabledStreamingRate = StreamingRate;
					if (_enabledStreamingRate != DspStreamingRate.Off)
					{
						CommandHandler.WaitOnResult(_module.EnableWeightStreaming(_enabledStreamingRate, null), false, 5000);
					}
					else
					{
						// A rate of Off falls back to ordinary polling even in streaming mode.
						PollTheFunc(0);
					}
				}
				else
				{
					PollTheFunc(0);
				}
			}
		}

		/// <summary>
		/// Disables weight streaming in the poller.
		/// </summary>
		internal void DisableStreaming()
		{
			lock (Lock)
			{
				// Streaming mode may only switch while disabled, because Disable relies on the
				// mode that was in force when Enable ran.
				if (PollingEnabled)
				{
					throw new InvalidOperationException(Resources.AnalogWeightPoller_DisableStreaming_Streaming_cannot_be_disabled_while_the_poller_is_enabled_);
				}

				_streaming = false;
			}
		}

		/// <summary>
		/// Enables weight streaming in the poller.
		/// </summary>
		/// <param name="module">The module to handle the weight streaming.</param>
		internal void EnableStreaming(DspModule module)
		{
			if (module == null)
			{
				throw new ArgumentNullException(@"module");
			}

			lock (Lock)
			{
				if (PollingEnabled)
				{
					throw new InvalidOperationException(Resources.AnalogWeightPoller_EnableStreaming_Streaming_cannot_be_enabled_while_the_poller_is_enabled_);
				}

				_streaming = true;
				_module = module;
			}
		}

		#endregion
	}
}
