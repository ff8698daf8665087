/*
 * Writes field lists as CSV rows to the file that Initialize sets.
 */
using System.Collections.Generic;
using JS.Common.IO;

namespace ELBELIA.Alta.Logging
{
    public interface ICsvWriter
    {
        void Initialize(string filePath);
        void Initialize(string filePath, FileSystem fileSystem);
        void Write(IList<string> fields);
    }
}
