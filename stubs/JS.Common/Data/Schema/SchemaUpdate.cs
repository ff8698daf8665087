// Stand-in for the maker's JS.Common.Data.Schema: the script that takes a schema from one version to the next.
using System.Collections.Generic;

namespace JS.Common.Data.Schema
{
    public class SchemaUpdate
    {
        public SchemaUpdate(SchemaVersion preUpdateVersion, SchemaVersion postUpdateVersion, string script)
        {
            PreUpdateVersion = preUpdateVersion;
            PostUpdateVersion = postUpdateVersion;
            Script = script;
        }

        public SchemaVersion PreUpdateVersion { get; }

        public SchemaVersion PostUpdateVersion { get; }

        /// <summary>The update's statements, separated by GO lines.</summary>
        public string Script { get; }
    }

    public class SchemaUpdateList
    {
        public List<SchemaUpdate> SchemaUpdates { get; set; } = new List<SchemaUpdate>();
    }
}
