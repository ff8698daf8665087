/*
 * Gives log4net the full path of the diagnostics CSV file in the application error log folder,
 * ignoring the state it is passed.
 */
using System.Diagnostics.CodeAnalysis;

namespace ELBELIA.Alta
{
    using System.IO;
    using log4net.Util;

    public class DiagnosticFilePatternConverter : PatternConverter
    {
        #region Methods

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.IO.TextWriter.Write(System.String)")]
        public override void Convert(TextWriter writer, object state)
        {
            // The path is rebuilt from Locations on every call.
            writer.Write(Path.Combine(Locations.AppErrorLogRoot, "HM800-Diagnostics.csv"));
        }

        #endregion Methods
    }
}
