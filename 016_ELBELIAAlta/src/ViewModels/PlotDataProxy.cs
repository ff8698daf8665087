/*
 * Serves a plot's identifier and trait display values through a string indexer keyed
 * "Identifier:name" or "Trait:name". On a cache miss it stores "-", asks the plot data requester
 * to fetch the value and returns "-". UpdateIdentifierData and UpdateTraitData later store the
 * extracted value and raise a change for "Item[]" so bound views read the indexer again. The
 * static GetIndexerName helpers build keys in the same form the indexer parses.
 */
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Map;
using DorneBex.Mvvm.ViewModel;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.ViewModels;

public sealed class PlotDataProxy : ViewModelBase
{
	private const string NotAvailable = "-";

	/// <summary>
	/// Matching ignores case and group 1 captures the whole remainder, so "trait:Height:2" yields
	/// "Height:2".
	/// </summary>
	private static readonly Regex TraitNameMapping = new("^Trait:(.*)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
	private static readonly Regex IdentifierNameMapping = new("^Identifier:(.*)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

	public const string IdentifierTag = "Identifier";
	public const string TraitTag = "Trait";

	private readonly IPlotProxyDataRequester _plotDataRequester;

	/// <summary>
	/// Concurrent because the update methods resume after ConfigureAwait(false) and can run on any
	/// thread while views read the indexer.
	/// </summary>
	private readonly ConcurrentDictionary<string, string> _identifierData = [];
	private readonly ConcurrentDictionary<string, string> _traitData = [];


	public PlotDataProxy(
		ILogger<PlotDataProxy> logger,
		int sequenceNumber,
		PlotKey plotKey,
		IPlotProxyDataRequester plotDataRequester
	)
		: base(logger)
	{
		_plotDataRequester = plotDataRequester;
		PlotKey = plotKey;
		SequenceNumber = sequenceNumber;
	}

	public required IReadOnlyDictionary<string, Trait> AvailableTraits { get; set; }

	/// <summary>
	/// Returns empty for a blank name, an unknown prefix or an empty suffix. The Trait prefix is
	/// tested before Identifier.
	/// </summary>
	public string this[string name]
	{
		get
		{
			if (string.IsNullOrWhiteSpace(name))
			{
				return string.Empty;
			}

			var traitMatch = TraitNameMapping.Match(name);
			var isIdentifier = false;

			string indexerWithoutTag;
			string traitName;
			RepetitiveId repetitiveId;

			if (traitMatch.Success)
			{
				indexerWithoutTag = traitMatch.Groups[1].Value;
			}
			else
			{
				var identifierMatch = IdentifierNameMapping.Match(name);
				if (!identifierMatch.Success)
				{
					return string.Empty;
				}

				isIdentifier = true;
				indexerWithoutTag = identifierMatch.Groups[1].Value;
			}

			if (string.IsNullOrEmpty(indexerWithoutTag))
			{
				return string.Empty;
			}

			if (isIdentifier)
			{
				return GetOrRequestIdentifierDisplayValue(indexerWithoutTag) ?? string.Empty;
			}

			// The full suffix is kept as the cache key, while DeconstructTraitName yields the bare
			// name and RepetitiveId sent to the requester.
			traitName = indexerWithoutTag;
			(indexerWithoutTag, repetitiveId) = indexerWithoutTag.DeconstructTraitName();

			return GetOrRequestTraitDisplayValue(indexerWithoutTag, repetitiveId, traitName) ?? string.Empty;
		}
	}

	public required PhysicalToDisplayConverter PhysicalToDisplayConverter { get; set; }

	public int SequenceNumber { get; }

	public PlotKey PlotKey { get; private set; }

	/// <summary>
	/// The "-" placeholder is stored before requesting, so later reads return it without issuing
	/// another request until the update replaces it.
	/// </summary>
	private string? GetOrRequestIdentifierDisplayValue(string identifierName)
	{
		if (_identifierData.TryGetValue(identifierName, out var value))
		{
			return value;
		}

		_identifierData.TryAdd(identifierName, NotAvailable);
		_plotDataRequester.RequestIdentifierData(this, identifierName);
		return NotAvailable;
	}

	/// <summary>
	/// Despite its name, the third parameter receives the full suffix and is the cache key.
	/// UpdateTraitData stores under GetTraitDataCacheKeyName, so the two keys coincide only when
	/// that format produces the same text.
	/// </summary>
	private string? GetOrRequestTraitDisplayValue(string traitName, RepetitiveId repetitiveId,
		string indexerWithoutTag)
	{
		if (_traitData.TryGetValue(indexerWithoutTag, out var value))
		{
			return value;
		}

		_traitData.TryAdd(indexerWithoutTag, NotAvailable);
		_plotDataRequester.RequestTraitData(this, traitName, repetitiveId);
		return NotAvailable;
	}

	public async Task UpdateIdentifierData(IMapDataExtractor extractor, IdentifierDataKey key)
	{
		// The plot key is replaced by the one the data came from.
		PlotKey = key.PlotKey;
		var value = await extractor.GetIdentifierValue(key).ConfigureAwait(false);

		_identifierData.AddOrUpdate(key.IdentifierName, _ => value, (_, _) => value);

		ForceViewUpdate();
	}

	public async Task UpdateTraitData(IMapDataExtractor extractor, TraitDataKey key)
	{
		PlotKey = key.PlotKey;
		var format = string.Empty; // Default format

		if (AvailableTraits.TryGetValue(key.TraitName, out var trait)
			&& trait.DataType == DataType.Numeric)
		{
			// For example, Precision 2 gives "F2". Traits that are unknown or not numeric keep the
			// empty format.
			format = "F" + trait.Precision;
		}

		var value = await extractor.GetTraitValue(key, format: format).ConfigureAwait(false);
		_traitData.AddOrUpdate(GetTraitDataCacheKeyName(key.TraitName, key.RepetitiveId), _ => value, (_, _) => value);

		ForceViewUpdate();
	}

	private void ForceViewUpdate()
	{
		// "Item[]" is the property name bindings use for indexers, so every indexer binding on
		// this object refreshes at once.
		OnPropertyChanged("Item[]");
	}

	private static string GetIdentifierIndexerName(string identifierName)
	{
		return IdentifierTag + ":" + identifierName;
	}

	internal static string GetIndexerName(Identifier identifier)
	{
		return GetIdentifierIndexerName(identifier.Name);
	}

	internal static string GetIndexerName(Trait trait, RepetitiveId repetitiveId)
	{
		return GetTraitIndexerName(trait.Name, repetitiveId);
	}

	private static string GetTraitIndexerName(string traitName, RepetitiveId repetitiveId)
	{
		return TraitTag + ":" + GetTraitDataCacheKeyName(traitName, repetitiveId);
	}

	private static string GetTraitDataCacheKeyName(string traitName, RepetitiveId repetitiveId)
	{
		// With no repetition the key is just the trait name, for example "Height". Otherwise the
		// key is the name, a colon and the RepetitiveId text.
		return repetitiveId.IsNone ? traitName ?? "" : traitName + ":" + repetitiveId;
	}
}
