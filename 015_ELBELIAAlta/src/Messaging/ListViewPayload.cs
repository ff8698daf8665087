using System;
using System.Collections.Generic;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Alta.Messaging
{
    /// <summary>
    /// Pairs each trait column with the repetition it shows, and carries the units values are shown
    /// in. The dictionary and list are stored as given, without being copied.
    /// </summary>
    public class ListViewPayload
    {
        public ListViewPayload(Dictionary<Trait, RepetitiveId> traitColumns, IList<Identifier> identifierColumns, Units displayUnits)
        {
            DisplayUnits = displayUnits;
            TraitColumns = traitColumns;
            IdentifierColumns = identifierColumns;
        }

        public IList<Identifier> IdentifierColumns { get; private set; }
        public Dictionary<Trait, RepetitiveId> TraitColumns { get; private set; }
        public Units DisplayUnits { get; private set; }
    }
}
