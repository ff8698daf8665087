using System;
using System.Collections.Generic;
using ELBELIA.Alta.Map;

namespace ELBELIA.Alta.Messaging
{
    /// <summary>
    /// Pairs each trait column with an optional date. The dictionary and list are stored as given,
    /// without being copied.
    /// </summary>
    public class ListViewPayload
    {
        public ListViewPayload(Dictionary<Trait, DateTime?> traitColumns, IList<Identifier> identifierColumns)
        {
            TraitColumns = traitColumns;
            IdentifierColumns = identifierColumns;
        }

        public IList<Identifier> IdentifierColumns { get; private set; }
        public Dictionary<Trait, DateTime?> TraitColumns { get; private set; }
    }
}
