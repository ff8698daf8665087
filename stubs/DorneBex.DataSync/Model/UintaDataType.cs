// Stands in for DorneBex.DataSync.Model.UintaDataType (the maker's data sync library): the kinds of sync service entities.
namespace DorneBex.DataSync.Model;

public enum UintaDataType
{
    User,
    Project,
}
