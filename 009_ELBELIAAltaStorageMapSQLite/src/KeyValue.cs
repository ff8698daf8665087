/*
 * Generic string pair row, keyed by a Key of up to 100 characters.
 */
using SQLite;

namespace ELBELIA.Alta.Storage.Map.SQLite
{
    internal class KeyValue
    {
        [PrimaryKey]
        [MaxLength(100)]
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
