/*
 * Reads and writes twelve tilt coefficients, A to D for each of x, y and z, as sub-indices of SDO
 * object 0x5139 on the node two above the module address. Retrieve and Store each run on a worker
 * task. The task issues one SDO transfer per coefficient in a fixed order and waits up to five
 * seconds for each before starting the next. The first failure completes the caller's result with
 * that error. ProcessSdoReply fills _pendingCoefficients as replies arrive, and Store finishes by
 * writing 0x1234 to the commit sub-index.
 */
namespace ELBELIA.Samples.Commands
{
	using System;
	using System.Threading.Tasks;
	using ELBELIA.Devices;
	using ELBELIA.Devices.Commands;
	using JS.Common;
	using CoefficientIndex = ELBELIA.Devices.VCG.VCG.Sdo.ModuleCoefficients;

	public class ModuleCoefficientsCommand : StandaloneSDOCommand<CoefficientIndex>, IModuleCoefficientsCommand
	{
		/// <summary>
		/// Staging copy of the coefficients. ProcessSdoReply fills it during a retrieve, and Store
		/// seeds it with the values to write.
		/// </summary>
		private ModuleCoefficients _pendingCoefficients;

		public ModuleCoefficientsCommand(ModuleInterface module)
			: base(0x5139, 12, module)
		{
			// Replies come from the module address plus two; for example, address 0x10 gives 0x12.
			// The byte cast wraps past 0xFF.
			this.ReceiverNodeId = (byte)(module.Address + 2);
		}

		public ModuleCoefficients Coefficients { get; set; }

		protected override void ProcessSdoReply(CanDataReceivedEventArgs args)
		{
			var data = args.Data;
			// Every reply payload is decoded as a little-endian 32-bit float from offset 0 before
			// the sub-index is examined, including the commit acknowledgment.
			var coef = EndianAwareBitConverter.ToSingle(data.Data, 0, Endianness.Little);
			this.Logger.Debug($"Module coefficient SDO reply: {data.SubIndex} = {coef}.");

			// Each coefficient case stores its value and then jumps to the commit case. So every
			// recognised sub-index marks the frame handled and completes the current transfer,
			// while an unknown sub-index throws on the receive path.
			switch ((CoefficientIndex)data.SubIndex)
			{
				case CoefficientIndex.Ax:
					this._pendingCoefficients.Ax = coef;
					goto case CoefficientIndex.CommitIndex;
				case CoefficientIndex.Bx:
					this._pendingCoefficients.Bx = coef;
					goto case CoefficientIndex.CommitIndex;
				case CoefficientIndex.Cx:
					this._pendingCoefficients.Cx = coef;
					goto case CoefficientIndex.CommitIndex;
				case CoefficientIndex.Dx:
					this._pendingCoefficients.Dx = coef;
					goto case CoefficientIndex.CommitIndex;
				case CoefficientIndex.Ay:
					this._pendingCoefficients.Ay = coef;
					goto case CoefficientIndex.CommitIndex;
				case CoefficientIndex.By:
					this._pendingCoefficients.By = coef;
					goto case CoefficientIndex.CommitIndex;
				case CoefficientIndex.Cy:
					this._pendingCoefficients.Cy = coef;
					goto case CoefficientIndex.CommitIndex;
				case CoefficientIndex.Dy:
					this._pendingCoefficients.Dy = coef;
					goto case CoefficientIndex.CommitIndex;
				case CoefficientIndex.Az:
					this._pendingCoefficients.Az = coef;
					goto case CoefficientIndex.CommitIndex;
				case CoefficientIndex.Bz:
					this._pendingCoefficients.Bz = coef;
					goto case CoefficientIndex.CommitIndex;
				case CoefficientIndex.Cz:
					this._pendingCoefficients.Cz = coef;
					goto case CoefficientIndex.CommitIndex;
				case CoefficientIndex.Dz:
					this._pendingCoefficients.Dz = coef;
					goto case CoefficientIndex.CommitIndex;
				case CoefficientIndex.CommitIndex:
					args.Handled = true;
					this.CompleteCommand(false);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		public IDeviceCommandResult Retrieve()
		{
			// The result is returned at once and is completed later from the worker task.
			var re = new DeviceCommandResult(this.CommandKey);
			Task.Run(
				() =>
				{
					this.Logger.Info("Retrieving all DSP module tilt coefficients.");
					foreach (var index in new[]
					{
						CoefficientIndex.Ax, CoefficientIndex.Bx, CoefficientIndex.Cx, CoefficientIndex.Dx,
						CoefficientIndex.Ay, CoefficientIndex.By, CoefficientIndex.Cy, CoefficientIndex.Dy,
						CoefficientIndex.Az, CoefficientIndex.Bz, CoefficientIndex.Cz, CoefficientIndex.Dz
					})
					{
						// Each read is waited on before the next is issued, so replies come back
						// one sub-index at a time.
						var result = this.Read(index);
						if (CommandHandler.Wait(result, true, 5000)
						    != CommandHandlerWaitResult.Success)
						{
							// When the failed result carries no exception, a plain
							// DeviceCommandException is reported instead.
							re.Complete(result.Exception ?? new DeviceCommandException(), false);
							return;
						}
					}

					// Coefficients changes only after all twelve reads succeed. After a failure it
					// keeps its old value, though _pendingCoefficients may already hold some new
					// values.
					this.Coefficients = this._pendingCoefficients;
					re.Complete(false);
					this.Logger.Info($"Retrieve module tilt complete: {this._pendingCoefficients}.");
				});

			return re;
		}

		public IDeviceCommandResult Store(ModuleCoefficients coefficients)
		{
			// Coefficients takes the requested values before any write is confirmed, so it holds
			// them even if the store later fails.
			this.Coefficients = coefficients;
			this._pendingCoefficients = coefficients;
			var re = new DeviceCommandResult(this.CommandKey);
			Task.Run(
				() =>
				{
					this.Logger.Info($"Storing all DSP module tilt coefficients:{coefficients}.");
					// Values are sent as single-precision floats, matching how replies are
					// decoded.
					foreach (var iParam in new (CoefficientIndex, double)[]
					{
						(CoefficientIndex.Ax           , this._pendingCoefficients.Ax),
						(CoefficientIndex.Bx           , this._pendingCoefficients.Bx),
						(CoefficientIndex.Cx           , this._pendingCoefficients.Cx),
						(CoefficientIndex.Dx           , this._pendingCoefficients.Dx),
						(CoefficientIndex.Ay           , this._pendingCoefficients.Ay),
						(CoefficientIndex.By           , this._pendingCoefficients.By),
						(CoefficientIndex.Cy           , this._pendingCoefficients.Cy),
						(CoefficientIndex.Dy           , this._pendingCoefficients.Dy),
						(CoefficientIndex.Az           , this._pendingCoefficients.Az),
						(CoefficientIndex.Bz           , this._pendingCoefficients.Bz),
						(CoefficientIndex.Cz           , this._pendingCoefficients.Cz),
						(CoefficientIndex.Dz           , this._pendingCoefficients.Dz),
					})
					{
						var (key, value) = iParam;
						this.Logger.Debug($"Storing module coefficient: {key} = {value}.");
						var result = this.Write<double>(value, key);
						if (CommandHandler.Wait(result, true, 5000)
						    != CommandHandlerWaitResult.Success)
						{
							re.Complete(result.Exception ?? new DeviceCommandException(), false);
							return;
						}
					}
					// need to commit RAM to Eeprom:
					var result2 = this.Write(0x1234, CoefficientIndex.CommitIndex);
					// Reached only after all twelve writes succeeded. A failed commit still fails
					// the whole store, even though the values were already written.
					if (CommandHandler.Wait(result2, true, 5000)
					    != CommandHandlerWaitResult.Success)
					{
						re.Complete(result2.Exception ?? new DeviceCommandException(), false);
						return;
					}
					re.Complete(false);
					this.Logger.Info("Store module tilt complete.");
				});
			return re;
		}
	}
}
