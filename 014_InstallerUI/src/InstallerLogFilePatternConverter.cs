using log4net.Util;
using System;
using System.IO;

namespace InstallerUI
{
	public class InstallerLogFilePatternConverter : PatternConverter
	{
		public override void Convert(TextWriter writer, object state)
		{
			// The file name is fixed, so every run writes Melbevo_BA.txt inside the current run's
			// log directory.
			string logName = string.Format("Melbevo_BA.txt");
			writer.Write(System.IO.Path.Combine(MelbevoInstaller.LogDirectory, logName));
		}
	}
}
