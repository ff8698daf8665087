/*
 * Stores note text under an integer Id the caller supplies.
 */
using SQLite;

namespace ELBELIA.Alta.Storage.Map.SQLite
{
    internal class QuickNote
    {
        [PrimaryKey]
        public int Id { get; set; }

        public string Note { get; set; }
    }
}
