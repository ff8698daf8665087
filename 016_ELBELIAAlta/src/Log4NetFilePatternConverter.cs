namespace ELBELIA.Alta
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using log4net.Repository.Hierarchy;
    using log4net.Util;

    /// <summary>
    /// A log4net <see cref="log4net.Appender.FileAppender"/> converter that substitutes a token
    /// for the application's log file name
    /// </summary>
    [Localizable(false)]
    public class Log4NetFilePatternConverter : PatternConverter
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
            // Builds the log file path from the application error-log root plus the file name
            // "Melbevo_log.txt".
            writer.Write(Path.Combine(Locations.AppErrorLogRoot, string.Format("{0}_log.txt", "Melbevo")));
        }
    }
}
