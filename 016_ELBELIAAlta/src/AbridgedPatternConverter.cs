namespace ELBELIA.Alta
{
    using System.IO;

    using log4net.Repository.Hierarchy;
    using log4net.Util;

    /// <summary>
    /// A log4net <see cref="log4net.Appender.FileAppender"/> converter that substitutes a token
    /// for the abridged log file name
    /// </summary>
    public class AbridgedPatternConverter : PatternConverter
    {
        /// <summary>
        /// Write the converted result to the writer
        /// </summary>
        /// <param name="writer">
        /// The writer.
        /// </param>
        /// <param name="state">
        /// The state.
        /// </param>
        public override void Convert(TextWriter writer, object state)
        {
            // Builds the abridged log path from the same root as the main log, so both files
            // always sit side by side.
            writer.Write(Path.Combine(Locations.AppErrorLogRoot, "Melbevo_abridged_log.txt"));
        }
    }
}
