/*
 * Reads and writes the columns of a collection-info row by fixed column position, with IDataRecord
 * for reads and ISettableRecord for writes. The class keeps no per-instance state, so one instance
 * can serve any number of records. Every getter and setter depends on the ordinal constants
 * matching the table's column order. Collection mode is held as a nullable 16-bit integer and
 * converted to and from the enum on each access.
 */
using System;
using System.Data;
using ELBELIA.Devices;
using JS.Common.Data;
using JS.Common.Data.SqlCe;

namespace ELBELIA.Alta.Storage.Map.SqlCe
{
  public class CollectionInfoTableMapper
  {
    public static readonly string TableName = "CollectionInfo";

    public int GetHarvestSequenceNumber(IDataRecord record)
    {
      // Read as a non-nullable 32-bit value, unlike the collection mode column.
      return DbDataHandler.GetInt32(CurrentHarvestSequenceNumberOrdinal, record);
    }

    public void SetHarvestSequenceNumber(ISettableRecord record, int sequenceNumber)
    {
      record.SetInt32(CurrentHarvestSequenceNumberOrdinal, sequenceNumber);
    }

    public int GetNoteTakingSequenceNumber(IDataRecord record)
    {
      return DbDataHandler.GetInt32(CurrentNoteTakingSequenceNumberOrdinal, record);
    }

    public void SetNoteTakingSequenceNumber(ISettableRecord record, int sequenceNumber)
    {
      record.SetInt32(CurrentNoteTakingSequenceNumberOrdinal, sequenceNumber);
    }

    public CollectionMode? GetCollectionMode(IDataRecord record)
    {
      short? currentCollectionMode = DbDataHandler.GetNullableInt16(CurrentCollectionModeOrdinal, record);
      // A null column gives a null mode. Otherwise Enum.ToObject turns the short into
      // CollectionMode, and it does so even for a number that has no named enum member.
      return currentCollectionMode == null ? (CollectionMode?)null : (CollectionMode)Enum.ToObject(typeof(CollectionMode), currentCollectionMode.Value);
    }

    public string GetMoistureCurveName(IDataRecord record)
    {
      return DbDataHandler.GetString(CurrentMoistureCurveNameOrdinal, record);
    }

    public string GetNavigationName(IDataRecord record)
    {
      return DbDataHandler.GetString(CurrentNavigationNameOrdinal, record);
    }

    public string GetSubNavigationName(IDataRecord record)
    {
      return DbDataHandler.GetString(CurrentSubNavigationNameOrdinal, record);
    }

    public string GetTemplateName(IDataRecord record)
    {
      return DbDataHandler.GetString(CurrentTemplateNameOrdinal, record);
    }

    public void SetCollectionMode(ISettableRecord record, CollectionMode? collectionMode)
    {
      // A null mode clears the column through SetValue. Otherwise the enum's numeric value is
      // narrowed to short, which is the form GetCollectionMode reads back.
      if (collectionMode == null)
        record.SetValue(CurrentCollectionModeOrdinal, null);
      else
        record.SetInt16(CurrentCollectionModeOrdinal, (short)collectionMode.Value);
    }

    public void SetMoistureCurveName(ISettableRecord record, string moistureCurveName)
    {
      record.SetString(CurrentMoistureCurveNameOrdinal, moistureCurveName);
    }
    public void SetNavigationName(ISettableRecord record, string moistureCurveName)
    {
      // Whatever string is passed in goes to the navigation name column, despite the parameter's
      // name.
      record.SetString(CurrentNavigationNameOrdinal, moistureCurveName);
    }

    public void SetSubNavigationName(ISettableRecord record, string moistureCurveName)
    {
      record.SetString(CurrentSubNavigationNameOrdinal, moistureCurveName);
    }

    public void SetTemplateName(ISettableRecord record, string moistureCurveName)
    {
      record.SetString(CurrentTemplateNameOrdinal, moistureCurveName);
    }

    /// <summary>
    /// These are zero-based column positions: template 0, navigation 1, sub navigation 2, moisture
    /// curve 3, collection mode 4, harvest sequence 5, note-taking sequence 6. If the table's
    /// columns are reordered without changing these, every accessor reads or writes the wrong
    /// field.
    /// </summary>
    private const int CurrentCollectionModeOrdinal = 4;
    private const int CurrentMoistureCurveNameOrdinal = 3;
    private const int CurrentNavigationNameOrdinal = 1;
    private const int CurrentHarvestSequenceNumberOrdinal = 5;
    private const int CurrentSubNavigationNameOrdinal = 2;
    private const int CurrentTemplateNameOrdinal = 0;
    private const int CurrentNoteTakingSequenceNumberOrdinal = 6;
  }
}
