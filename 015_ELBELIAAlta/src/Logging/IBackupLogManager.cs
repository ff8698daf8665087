/*
 * Gives the current backup log and signals when it is replaced.
 */
using System;

namespace ELBELIA.Alta.Logging
{
    public interface IBackupLogManager
    {
        IBackupLog Logger { get; }
        event EventHandler LoggerChanged;
    }
}
