/*
 * Runs several exporters one after another on the same file path and merges their progress into
 * one 0–100 scale. Cancel is forwarded to every exporter.
 */
using System;
using System.ComponentModel;

namespace ELBELIA.Alta.Map
{
    public class MultiMapExporter : IMapExporter
    {
        private readonly IMapExporter[] _exporters;
        /// <summary>
        /// The 1-based position of the running exporter, used to credit the exporters before it in
        /// full.
        /// </summary>
        private int _startedExports;

        public MultiMapExporter(IMapExporter[] exporters)
        {
            _exporters = exporters;

            foreach (IMapExporter exporter in _exporters)
            {
                exporter.ProgressChanged += OnExporterProgressChanged;
            }
        }

        private void OnExporterProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // With 4 exporters, 50% from the second gives (1*100+50)/4 = 37%. Finished exporters are
            // credited in full, plus the share of the running exporter.
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs((int)(((_startedExports - 1) * 100.0 + e.ProgressPercentage) / _exporters.Length), e.UserState));
        }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        /// <summary>
        /// Every exporter gets the same path. An exception from one stops the exporters after it.
        /// </summary>
        public void Export(string filepath)
        {
            _startedExports = 0;
            foreach (IMapExporter exporter in _exporters)
            {
                _startedExports++;
                exporter.Export(filepath);
            }
        }

        /// <summary>
        /// Forwarded to every exporter, including those already finished or not yet started.
        /// </summary>
        public void Cancel()
        {
            foreach (IMapExporter exporter in _exporters)
            {
                exporter.Cancel();
            }
        }
    }
}
