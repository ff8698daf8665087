/*
 * Exports a map to a file path, reports progress, and can be cancelled.
 */
using System;
using System.ComponentModel;

namespace ELBELIA.Alta.Map
{
    public interface IMapExporter
    {
        event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        void Export(string filepath);
        void Cancel();
    }
}
