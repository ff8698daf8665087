/*
 * Collects the settings for importing a map from a CSV file and hands them to a MapImport built
 * over the same CsvExtraction. Most map properties write straight through to the importer's
 * MapInfo, so this class keeps little state of its own. UpdateMapAttributesFromFile reads the
 * file's headers and sorts them into identifier and trait name lists. The user can then remove
 * names from these lists. CreateIdentifiersAndTraitsListForImport comes last and turns the
 * remaining names into Trait and Identifier objects.
 */
using ELBELIA.Alta.Map;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DorneBex.Core;
using DorneBex.Core.Csv;

namespace ELBELIA.Alta.ViewModels.Helpers;

public class ImportMapAttributes
{
	private readonly CsvExtraction _csvExtraction;
	private readonly List<string> _identifierNameList;
	private readonly List<Identifier> _importIdentifierList;
	private readonly List<Trait> _importTraitList;
	private readonly List<string> _traitNameList;

	private string _mapDescription;
	private string _mapName;

	public ImportMapAttributes(CsvExtraction csvExtraction, ILoggerFactory loggerFactory)
	{
		_csvExtraction = csvExtraction;
		_traitNameList = new List<string>();
		_identifierNameList = new List<string>();
		_importIdentifierList = new List<Identifier>();
		_importTraitList = new List<Trait>();
		MapImporter = new MapImport(_csvExtraction, loggerFactory.CreateLogger<MapImport>());
	}

	/// <summary>
	/// Each read returns a new read-only wrapper over the live list, so it reflects later changes
	/// without allowing callers to edit the list.
	/// </summary>
	public ReadOnlyCollection<string> IdentifierNameList => new(_identifierNameList);

	public bool ImportGrainGageData { get; set; }

	public ReadOnlyCollection<Identifier> ImportIdentifierList => new(_importIdentifierList);

	public ReadOnlyCollection<Trait> ImportTraitList => new(_importTraitList);

	/// <summary>
	/// This lists the names of the importer's integer traits, or an empty list when the importer or
	/// its list is null.
	/// </summary>
	public ReadOnlyCollection<string> IntegerHeaderItems => MapImporter?.IntTraitList != null
		? new ReadOnlyCollection<string>(MapImporter.IntTraitList.Select(x => x.Name).ToList()) :
		new ReadOnlyCollection<string>(new List<string>());

	public string MapDescription
	{
		get => _mapDescription;
		set
		{
			_mapDescription = value;
			MapImporter.MapDescription = _mapDescription;
		}
	}

	public MapImport MapImporter { get; }

	public string MapImportFile
	{
		get => MapImporter.ImportFile;
		set => MapImporter.ImportFile = value;
	}

	public string MapName
	{
		get => _mapName;
		set
		{
			// The name is stored only when an importer exists, so that _mapName and
			// MapImporter.MapName stay equal.
			if (MapImporter != null)
			{
				_mapName = value;
				MapImporter.MapName = _mapName;
			}
		}
	}

	public int MapRangeInc
	{
		get => MapImporter.MapInfo.RangeIncrement;
		set => MapImporter.MapInfo.RangeIncrement = value;
	}

	public int MapRangesDeep
	{
		get => MapImporter.MapInfo.MapSize.RangesDeep;
		set
		{
			var rowsWide = MapImporter.MapInfo.MapSize.RowsWide;
			// MapSize is replaced as a whole while keeping the other dimension. For example, with
			// 10 ranges deep and 4 rows wide, setting 12 gives MapSize(12, 4).
			MapImporter.MapInfo.MapSize = new MapSize(value, rowsWide);
		}
	}

	public int MapRowInc
	{
		get => MapImporter.MapInfo.RowIncrement;
		set => MapImporter.MapInfo.RowIncrement = value;
	}

	public int MapRowsWide
	{
		get => MapImporter.MapInfo.MapSize.RowsWide;
		set
		{
			var rangesDeep = MapImporter.MapInfo.MapSize.RangesDeep;
			MapImporter.MapInfo.MapSize = new MapSize(rangesDeep, value);
		}
	}

	/// <summary>
	/// Unlike MapSelectedRow, this value stays local and is used only to leave the range column out
	/// of the identifiers.
	/// </summary>
	public string MapSelectedRange { get; set; }

	public string MapSelectedRow
	{
		get => MapImporter.SelectedRow;
		set => MapImporter.SelectedRow = value;
	}

	public int MapStartRange
	{
		get => MapImporter.MapInfo.StartPlotPosition.Range;
		set
		{
			var row = MapImporter.MapInfo.StartPlotPosition.Row;
			// PlotPosition takes the range first and the row second, and the other coordinate is
			// carried over.
			MapImporter.MapInfo.StartPlotPosition = new PlotPosition(value, row);
		}
	}

	public int MapStartRow
	{
		get => MapImporter.MapInfo.StartPlotPosition.Row;
		set
		{
			var range = MapImporter.MapInfo.StartPlotPosition.Range;
			MapImporter.MapInfo.StartPlotPosition = new PlotPosition(range, value);
		}
	}

	public ReadOnlyCollection<string> TraitNameList => new(_traitNameList);

	public void CreateIdentifiersAndTraitsListForImport()
	{
		// Both lists are cleared and rebuilt, so calling this again never duplicates entries.
		_importTraitList.Clear();
		foreach (var name in _traitNameList)
		{
			var trait = new Trait(name, DetermineTraitType(name));
			_importTraitList.Add(trait);
		}

		_importIdentifierList.Clear();
		// The columns chosen as range and row are skipped, and every other name becomes an INFO
		// identifier.
		foreach (var name in _identifierNameList)
			if (MapSelectedRange != name && MapSelectedRow != name)
			{
				var type = DataType.INFO;
				var identifier = new Identifier(name, type);
				_importIdentifierList.Add(identifier);
			}
	}

	public void RemoveSelectedStringFromIdentifiersOrTraitsList(string range)
	{
		// List.Remove drops only the first match and does nothing when the name is absent.
		_identifierNameList.Remove(range);
		_traitNameList.Remove(range);
	}

	public void UpdateMapAttributesFromFile()
	{
		// The importer must read the file first, so that Headers is current before the names are
		// sorted.
		MapImporter.GetImportFileInfo();
		FindTraitsAndIdentifiers();
	}

	private DataType DetermineTraitType(string traitName)
	{
		// The type comes from the first trait whose name matches exactly, with case counting. If
		// no trait matches, INFO is used.
		foreach (var trait in MapImporter.TraitList.Where(t => t.Name.Equals(traitName)))
			return trait.DataType;
		return DataType.INFO;
	}

	private void FindTraitsAndIdentifiers()
	{
		if (MapImporter != null)
		{
			_identifierNameList.Clear();
			_traitNameList.Clear();
			// For grain gage data, only the headers "Moisture", "Weight" and "TestWeight" become
			// traits, so "moisture" stays an identifier. Without grain gage data, every header
			// becomes an identifier.
			foreach (var name in MapImporter.Headers)
				if (ImportGrainGageData)
				{
					// grain gage column names
					if ("Moisture".Equals(name) || "Weight".Equals(name) || "TestWeight".Equals(name))
						_traitNameList.Add(name);
					else
						_identifierNameList.Add(name);
				}
				else
				{
					_identifierNameList.Add(name);
				}
		}
	}
}
