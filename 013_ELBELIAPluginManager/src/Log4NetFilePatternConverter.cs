/*
 * A log4net pattern converter that writes the fixed log path, AppErrorLogRoot\Melbevo_log.txt,
 * ignoring any state.
 */
using log4net.Util;
using System;
using System.IO;

namespace ELBELIA.PluginManager
{
    public class Log4NetFilePatternConverter : PatternConverter
    {
        public override void Convert(TextWriter writer, object state)
        {
            writer.Write(Path.Combine(Locations.AppErrorLogRoot, string.Format("{0}_log.txt", "Melbevo")));
        }
    }
}
