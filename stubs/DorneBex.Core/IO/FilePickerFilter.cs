// Stands in for DorneBex.Core.IO.FilePickerFilter of the maker's core library: a named set of file extensions (without dots).
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorneBex.Core.IO
{
    public sealed class FilePickerFilter
    {
        public FilePickerFilter(string name, params string[] extensions)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Extensions = extensions.Select(e => e.TrimStart('.')).ToList();
        }

        public string Name { get; }

        public IReadOnlyList<string> Extensions { get; }
    }
}
