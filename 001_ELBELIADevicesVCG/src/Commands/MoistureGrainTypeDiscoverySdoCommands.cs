/*
 * Discovers which grain models a moisture device supports through SDO reads, and publishes three
 * lists: the supported grain types, the known GrainModel values the device lacks, and the combined
 * available set. Querying any of the three list properties runs QueryGrainTypeInformation. That
 * method either reuses a filled cache, handles a count of zero, or issues device reads from a
 * background task. Replies reach ProcessSdoReply, which fills a per-query working array of model
 * ids and name parts and copies finished values into the GrainTypeInformation list that the
 * properties expose. Name parts for each grain are read one at a time, and ParseNamePart signals
 * through a shared TaskCompletionSource whether another part follows.
 */
using ELBELIA.Devices.Commands;
using static ELBELIA.Devices.VCG.VCG;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AsyncAwaitBestPractices;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.VCG.DeviceProperties;
using ELBELIA.Devices.VCG.Properties;
using static ELBELIA.Devices.VCG.VCG.Sdo;
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
	/// <summary>
	/// Each SDO sub-index packs a grain ordinal in the high nibble and a field code in the low
	/// nibble. The read loops use field 1 for the model id and fields 2 to 5 for the four name
	/// parts.
	/// </summary>
	public class MoistureGrainTypeDiscoverySdoCommands : SDOCommand<IVCGDevice, Sdo.MoistureGrainTypeDiscovery>
	{
		/// <summary>
		/// Per-query scratch space indexed by grain ordinal minus one. It is null outside a running
		/// query, which ProcessSdoReply uses to drop model and name replies.
		/// </summary>
		private (GrainModel Value, string ModifierId, string ApplicationId, string ReservedId1, string Reservedid2)[] _supportedGrainTypeInformationWorkingCache;
		/// <summary>
		/// Result list handed to the supported property; its entries are changed in place as model
		/// ids and complete names arrive.
		/// </summary>
		private List<GrainTypeInformation> _supportedGrainTypeInformationCache;
		/// <summary>
		/// Every GrainModel value paired with its invariant name, built once and used to derive the
		/// unsupported and available lists.
		/// </summary>
		private IEnumerable<GrainTypeInformation> _enumGrainTypeInformationCache;
		/// <summary>
		/// Replaced for each name-part read and completed by ParseNamePart with true when another
		/// part follows; it is null between queries, so late replies signal nothing.
		/// </summary>
		private TaskCompletionSource<bool> _queryNextNamePartEvent;

		public DeviceProperty<uint> SupportedGrainTypeCountProperty { get; }

		public DeviceProperty<IEnumerable<GrainTypeInformation>> SupportedGrainTypeInformationProperty { get; }
		public DeviceProperty<IEnumerable<GrainTypeInformation>> UnsupportedGrainTypeInformationProperty { get; }
		public DeviceProperty<IEnumerable<GrainTypeInformation>> AvailableGrainTypeInformationProperty { get; }

		public uint SupportedGrainModelCount => SupportedGrainTypeCountProperty.Value;

		public IEnumerable<GrainTypeInformation> SupportedGrainTypeInformation => SupportedGrainTypeInformationProperty.Value;

		public IEnumerable<GrainTypeInformation> UnsupportedGrainTypeInformation => UnsupportedGrainTypeInformationProperty.Value;

		public IEnumerable<GrainTypeInformation> AvailableGrainTypeInformation => AvailableGrainTypeInformationProperty.Value;

		public event EventHandler GrainTypeInformationListsChanged;

		public MoistureGrainTypeDiscoverySdoCommands(IVCGDevice grainGageDevice) : base(0x513B, 0x1a, grainGageDevice)
		{
			Timeout = 2000;

			// The 0 to 15 range matches the four-bit grain ordinal held in the sub-index high
			// nibble.
			SupportedGrainTypeCountProperty = RegisterProperty<uint>(
					Sdo.MoistureGrainTypeDiscovery.SupportedGrainTypeCount,
					nameof(SupportedGrainTypeCountProperty),
					Resources.MoistureGrainTypeDiscoverySdoCommands_Supported_Grain_Model_Count,
					validator: new NumericPropertyValueValidator<uint>(0, 15),
					formatter: NumericValueFormatter.Default
				)
				.AsDiagnostic(ReservedPropertyGroupings.MoistureCategory)
				.AsInfo(ReservedPropertyGroupings.SensorInfo);

			// The three list properties use cast codes 255, 254 and 253 rather than a field read,
			// and share one query override, so querying any of them refreshes all three.
			SupportedGrainTypeInformationProperty = RegisterProperty<IEnumerable<GrainTypeInformation>>(
					(Sdo.MoistureGrainTypeDiscovery)255,
					nameof(SupportedGrainTypeInformationProperty),
					Resources.MoistureGrainTypeDiscoverySdoCommands_Supported_Grain_Models,
					qryOverrideAction: QueryGrainTypeInformation,
					validator: new NoOpDevicePropertyValueValidator<IReadOnlyList<GrainTypeInformation>>(),
					formatter: new GrainTypeInformationListFormatter()
				)
				.AsDiagnostic(ReservedPropertyGroupings.MoistureCategory)
				.AsInfo(ReservedPropertyGroupings.SensorInfo);
			UnsupportedGrainTypeInformationProperty = RegisterProperty<IEnumerable<GrainTypeInformation>>(
					(Sdo.MoistureGrainTypeDiscovery)254,
					nameof(UnsupportedGrainTypeInformationProperty),
					Resources.MoistureGrainTypeDiscoverySdoCommands_Unsupported_Grain_Models,
					qryOverrideAction: QueryGrainTypeInformation,
					validator: new NoOpDevicePropertyValueValidator<IReadOnlyList<GrainTypeInformation>>(),
					formatter: new GrainTypeInformationListFormatter()
				)
				.AsDiagnostic(ReservedPropertyGroupings.MoistureCategory)
				.AsInfo(ReservedPropertyGroupings.SensorInfo);
			AvailableGrainTypeInformationProperty = RegisterProperty<IEnumerable<GrainTypeInformation>>(
					(Sdo.MoistureGrainTypeDiscovery)253,
					nameof(AvailableGrainTypeInformationProperty),
					Resources.MoistureGrainTypeDiscoverySdoCommands_Available_Grain_Models,
					qryOverrideAction: QueryGrainTypeInformation,
					validator: new NoOpDevicePropertyValueValidator<IReadOnlyList<GrainTypeInformation>>(),
					formatter: new GrainTypeInformationListFormatter()
				)
				.AsDiagnostic(ReservedPropertyGroupings.MoistureCategory)
				.AsInfo(ReservedPropertyGroupings.SensorInfo);

			SupportedGrainTypeCountProperty.SortOrder = 1;
			SupportedGrainTypeInformationProperty.SortOrder = 2;
			UnsupportedGrainTypeInformationProperty.SortOrder = 2;
			AvailableGrainTypeInformationProperty.SortOrder = 2;
		}

		/// <summary>
		/// Reallocates both caches with count blank entries when either is missing or the count
		/// changed. Blank entries have GrainModel 0, which keeps QueryGrainTypeInformation from
		/// reusing the list before model replies fill it. Because the working cache is nulled after
		/// each query, a later query normally reallocates.
		/// </summary>
		private void TryAllocateResultCaches(int count)
		{
			if (_supportedGrainTypeInformationCache == null || _supportedGrainTypeInformationWorkingCache == null || _supportedGrainTypeInformationCache.Count != count)
			{
				_supportedGrainTypeInformationWorkingCache = new (GrainModel, string, string, string, string)[count];
				_supportedGrainTypeInformationCache = new List<GrainTypeInformation>(count);
				for (int i = 0; i < count; i++)
				{
					_supportedGrainTypeInformationWorkingCache[i] = (0, null, null, null, null);
					_supportedGrainTypeInformationCache.Add(new GrainTypeInformation());
				}
			}
		}

		/// <summary>
		/// The returned result is already complete in the reuse and zero-count cases; otherwise the
		/// background task completes it later, carrying the first read exception if there is one.
		/// </summary>
		private IDeviceCommandResult QueryGrainTypeInformation()
		{
			DeviceCommandResult result = new DeviceCommandResult();
			// Captured so the end of the query can decide, by reference comparison, whether to
			// raise GrainTypeInformationListsChanged.
			var oldSupported = SupportedGrainTypeInformation;
			var oldUnsupported = UnsupportedGrainTypeInformation;

			if (_enumGrainTypeInformationCache == null)
			{
				var enumValues = Enum.GetValues(typeof(GrainModel));
				var enumInvariantNames = enumValues.Cast<GrainModel>().Select(v => v.GetInvariantName());
				// SkipWhile drops only leading entries whose value is 0, which keeps a zero member
				// out of the lists.
				_enumGrainTypeInformationCache = enumValues.Cast<GrainModel>().Zip(enumInvariantNames, (value, invariantName) => (value, invariantName)).SkipWhile(p => p.Item1 == 0).Select(p => new GrainTypeInformation(p.Item1, p.Item2)).ToList();
			}

			if (SupportedGrainModelCount == 0u)
			{
				// Blocks until the count query finishes, so the branches below see the device's
				// count.
				SupportedGrainTypeCountProperty.QueryPropertyValue().Wait(true);
			}

			// Reuse needs a list of the same length whose first entry already has a model id; a
			// newly allocated list fails the last test because its entries start at 0.
			if (_supportedGrainTypeInformationCache != null && _supportedGrainTypeInformationCache.Count == SupportedGrainModelCount && _supportedGrainTypeInformationCache.First().GrainModel != 0) // ReSharper disable once PossibleMultipleEnumeration
			{
				IEnumerable<GrainTypeInformation> unsupported = _enumGrainTypeInformationCache.Except(_supportedGrainTypeInformationCache);
				IEnumerable<GrainTypeInformation> available;

				// When the device supports every known model, the unsupported list takes the
				// WithNone form and available is the supported list itself.
				if (!unsupported.Any())
				{
					unsupported = unsupported.WithNone().ToList();
					available = _supportedGrainTypeInformationCache;
				}
				else
				{
					available = _supportedGrainTypeInformationCache.Union(unsupported).OrderBy(i => i.GrainModel);
				}

				SupportedGrainTypeInformationProperty.TrySetValue(_supportedGrainTypeInformationCache, false, false);
				UnsupportedGrainTypeInformationProperty.TrySetValue(unsupported, false, false);
				AvailableGrainTypeInformationProperty.TrySetValue(available, false, false);

				result.Complete(true);
			}
			else if (SupportedGrainModelCount == 0u)
			{
				// With no supported grains, every known model is both unsupported and available.
				_supportedGrainTypeInformationCache = Array.Empty<GrainTypeInformation>().WithNone().ToList();

				SupportedGrainTypeInformationProperty.TrySetValue(_supportedGrainTypeInformationCache, false, false);
				UnsupportedGrainTypeInformationProperty.TrySetValue(_enumGrainTypeInformationCache, false, false); // ReSharper disable once PossibleMultipleEnumeration
				AvailableGrainTypeInformationProperty.TrySetValue(_enumGrainTypeInformationCache, false, false);

				result.Complete(true);
			}
			else
			{
				TryAllocateResultCaches((int)SupportedGrainModelCount);

				// The reads run on a background task, so the caller gets the pending result at
				// once.
				Task.Run(async () =>
				{
					var results = new List<IDeviceCommandResult>();
					// Model-id reads for all grains are queued without waiting, e.g. grain 3 uses
					// sub-index 1 | 3 << 4 = 0x31; their replies may arrive while names are being
					// read.
					for (byte i = 1; i <= SupportedGrainModelCount; i++)
					{
						byte subIndex = 1;
						subIndex |= (byte)(i << 4);
						results.Add(Read(subIndex));
					}

					for (byte i = 1; i <= SupportedGrainModelCount; i++)
					{
						var morePartsRemain = true;
						// Name parts are read one at a time and each read waits until
						// ParseNamePart signals whether another part follows, or the read fails. A
						// grain's name stops at the first part ending in NUL, or after part 4 (field
						// 5), so grain 2 may use 0x22 and 0x23 only. Any reply completes every pending
						// read, so a read that succeeded still waits for its own part.
						for (byte j = 2; j <= 5 && morePartsRemain; j++)
						{
							// Captured in nameEvent before the Read call, so the await below
							// watches this part's signal.
							_queryNextNamePartEvent = new TaskCompletionSource<bool>();

							byte subIndex = j;
							subIndex |= (byte)(i << 4);
							var nameEvent = _queryNextNamePartEvent;
							var readResult = Read(subIndex);
							results.Add(readResult);
							await Task.WhenAny(nameEvent.Task, readResult.AsTask());
							// Short-circuiting on a failed read avoids awaiting a signal that no
							// reply will set.
							morePartsRemain = readResult.Exception == null && await nameEvent.Task;
						}
					}

					_queryNextNamePartEvent = null;

					// Waits for every read, including the model-id reads queued first, before
					// publishing the lists.
					await Task.WhenAll(results.Select(r => r.AsTask()));

					SupportedGrainTypeInformationProperty.TrySetValue(_supportedGrainTypeInformationCache, false, false);
					var unsupported = _enumGrainTypeInformationCache.Except(_supportedGrainTypeInformationCache);
					// Here available is the supported list merged with all known models, ordered
					// by GrainModel.
					var available = _supportedGrainTypeInformationCache.Union(_enumGrainTypeInformationCache).OrderBy(i => i.GrainModel);
					UnsupportedGrainTypeInformationProperty.TrySetValue(unsupported, false, false);
					AvailableGrainTypeInformationProperty.TrySetValue(available, false, false);

					// The command reports the first read exception, and counts as synchronous only
					// if every read did.
					var ex = results.Select(r => r.Exception).FirstOrDefault(e => e != null);
					var completedSynchronously = results.All(r => r.CompletedSynchronously);
					if (ex == null)
					{
						result.Complete(completedSynchronously);
					}
					else
					{
						result.Complete(ex, completedSynchronously);
					}

					// Nulling the working cache makes ProcessSdoReply ignore later model and name
					// replies, and it forces reallocation on the next query.
					_supportedGrainTypeInformationWorkingCache = null;
					if (!ReferenceEquals(SupportedGrainTypeInformation, oldSupported) || !ReferenceEquals(UnsupportedGrainTypeInformation, oldUnsupported))
					{
						GrainTypeInformationListsChanged?.Invoke(this, EventArgs.Empty);
					}
				}).SafeFireAndForget();
			}

			return result;
		}

		/// <summary>
		/// Routes each reply by its sub-index nibbles: for example, 0x31 is field 1 (model id) for
		/// grain 3, stored at working index 2.
		/// </summary>
		protected override void ProcessSdoReply(CanDataReceivedEventArgs args)
		{
			CanData data = args.Data;
			Sdo.MoistureGrainTypeDiscovery subIndex = (Sdo.MoistureGrainTypeDiscovery)(byte)(data.SubIndex & 0xf);
			int grainTypeRequestIndex = (data.SubIndex & 0xf0) >> 4;

			// Outside a query only count replies are accepted; any other reply returns without
			// being marked handled.
			if (subIndex != MoistureGrainTypeDiscovery.SupportedGrainTypeCount && _supportedGrainTypeInformationWorkingCache == null)
			{
				return;
			}

			// Replies with a grain ordinal of 0 or above the count skip the switch, but they are
			// still marked handled and complete the command.
			if (grainTypeRequestIndex > 0 && grainTypeRequestIndex <= SupportedGrainModelCount || subIndex == Sdo.MoistureGrainTypeDiscovery.SupportedGrainTypeCount)
			{
				switch (subIndex)
				{
					case Sdo.MoistureGrainTypeDiscovery.SupportedGrainTypeCount:
						// The count is a big-endian 32-bit value taken from the start of the
						// payload.
						SupportedGrainTypeCountProperty.TrySetValue(EndianAwareBitConverter.ToUInt32(data.Data, 0, Endianness.BigEndian), true, false);
						break;
					case Sdo.MoistureGrainTypeDiscovery.GrainTypeModelIdentifier:
						var v = (GrainModel)EndianAwareBitConverter.ToUInt32(data.Data, 0, Endianness.BigEndian);

						_supportedGrainTypeInformationWorkingCache[grainTypeRequestIndex - 1].Value = v;

						// Model ids are copied into the published list only once every slot is
						// nonzero, so the list changes in one step rather than once per reply.
						if (_supportedGrainTypeInformationWorkingCache.All(i => i.Value != 0))
						{
							for (int i = 0; i < SupportedGrainModelCount; i++)
							{
								_supportedGrainTypeInformationCache[i].GrainModel = _supportedGrainTypeInformationWorkingCache[i].Value;
							}
						}

						break;
					case Sdo.MoistureGrainTypeDiscovery.NamePart1:
					case Sdo.MoistureGrainTypeDiscovery.NamePart2:
					case Sdo.MoistureGrainTypeDiscovery.NamePart3:
					case Sdo.MoistureGrainTypeDiscovery.NamePart4:
						ParseNamePart(subIndex, grainTypeRequestIndex, data.Data);

						break;
					default:
						// An unknown field code is logged and returns without marking the reply
						// handled or completing the command.
						Logger.Error($"Received invalid or unsupported {nameof(MoistureGrainTypeDiscovery)} SDO sub-index: {data.SubIndex}");
						return;
				}
			}

			args.Handled = true;
			CompleteCommand(false);
		}

		/// <summary>
		/// Decodes one name part as ASCII and stores it in the working slot for its field.
		/// </summary>
		private void ParseNamePart(MoistureGrainTypeDiscovery subIndex, int grainTypeRequestIndex, byte[] data)
		{
			var s = System.Text.Encoding.ASCII.GetString(data);

			var ordinal = grainTypeRequestIndex - 1;
			// A part is the last one when its final byte is NUL or it is part 4; for example, a
			// part-2 reply ending in 0 ends the name after two parts.
			var lastPart = s.Last() == 0 || subIndex == MoistureGrainTypeDiscovery.NamePart4;
			// NULs are trimmed from both ends first, then whitespace.
			s = s.Trim('\0').Trim();

			switch (subIndex)
			{
				case MoistureGrainTypeDiscovery.NamePart1:
					_supportedGrainTypeInformationWorkingCache[ordinal].ModifierId = s;
					break;
				case MoistureGrainTypeDiscovery.NamePart2:
					_supportedGrainTypeInformationWorkingCache[ordinal].ApplicationId = s;
					break;
				case MoistureGrainTypeDiscovery.NamePart3:
					_supportedGrainTypeInformationWorkingCache[ordinal].ReservedId1 = s;
					break;
				case MoistureGrainTypeDiscovery.NamePart4:
					_supportedGrainTypeInformationWorkingCache[ordinal].Reservedid2 = s;
					break;
			}

			if (lastPart)
			{
				// Parts never received stay null from allocation, and string concatenation treats
				// null as empty.
				_supportedGrainTypeInformationCache[ordinal].InvariantName =
					_supportedGrainTypeInformationWorkingCache[ordinal].ModifierId +
					_supportedGrainTypeInformationWorkingCache[ordinal].ApplicationId +
					_supportedGrainTypeInformationWorkingCache[ordinal].ReservedId1 +
					_supportedGrainTypeInformationWorkingCache[ordinal].Reservedid2;
			}

			// Signals the waiting read loop: true asks for the next part and false ends this
			// grain, while the null check drops signals that arrive after the query finished.
			_queryNextNamePartEvent?.TrySetResult(!lastPart);
		}
	}
}
