// Stands in for DorneBex.DataSync.Model.IUintaData (the maker's data sync library): an entity of the sync service, known by its id and kind.
namespace DorneBex.DataSync.Model;

public interface IUintaData
{
    string Id { get; }

    UintaDataType EntityType { get; }
}
