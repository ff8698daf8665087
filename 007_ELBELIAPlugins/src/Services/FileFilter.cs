/*
 * Describes one file-dialog filter as a description plus its patterns, and builds the
 * pipe-separated filter string from a list of such filters. Equality compares descriptions
 * ordinally and compares pattern arrays of equal length without regard to order. GetFilterString
 * uses that equality to write each distinct filter's section once.
 */
using System.Linq;
using System.Text;
using ELBELIA.Alta.Properties;

namespace ELBELIA.Plugins.Services
{
    public struct FileFilter
    {
        public FileFilter(string description, params string[] filterPatterns)
            : this()
        {
            Description = description;
            FilterPatterns = filterPatterns;
        }

        #region Properties

        public string Description { get; }

        public string[] FilterPatterns { get; }

        #endregion Properties

        #region Methods

        public bool Equals(FileFilter other)
        {
            if (!string.Equals(Description, other.Description))
                return false;

            if (FilterPatterns == null && other.FilterPatterns == null)
                return true;

            if (FilterPatterns == null || other.FilterPatterns == null)
                return false;

            if (FilterPatterns.Length != other.FilterPatterns.Length)
                return false;

            // Order is ignored, so the patterns a, b equal the patterns b, a.
            return FilterPatterns.All(item => other.FilterPatterns.Contains(item));
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is FileFilter && Equals((FileFilter) obj);
        }

        public override int GetHashCode()
        {
            return ((Description?.GetHashCode() ?? 0) * 397) ^ (FilterPatterns?.GetHashCode() ?? 0);
        }

        /// <summary>
        /// Each filter must have non-null FilterPatterns, because both loops enumerate them.
        /// Example: the filters (Text, *.txt) and (CSV, *.csv, *.tsv) give the resource prefix
        /// followed by *.txt;*.csv;*.tsv|Text|*.txt|CSV|*.csv;*.tsv.
        /// </summary>
        public static string GetFilterString(System.Collections.Generic.IEnumerable<FileFilter> filters)
        {
            if (filters == null)
                return null;

            var filterData = new System.Collections.Generic.List<FileFilter>();
            var sb = new StringBuilder();
            sb.Append(Resource.FileFilter_GetFilterString_Supported_File_Types_);
            // anyPatternWritten turns true once the first pattern is written, so later
            // patterns get a ';' before them.
            bool anyPatternWritten = false;
            foreach (FileFilter filter in filters)
            {
                // A repeated filter still adds its patterns to the combined first section; only
                // the description sections are deduplicated.
                if (!filterData.Contains(filter))
                {
                    filterData.Add(filter);
                }

                foreach (string pattern in filter.FilterPatterns)
                {
                    if (anyPatternWritten)
                    {
                        sb.AppendFormat(";{0}", pattern);
                    }
                    else
                    {
                        anyPatternWritten = true;
                        sb.AppendFormat("{0}", pattern);
                    }
                }
            }

            foreach (FileFilter filter in filterData)
            {
                string patterns = null;
                foreach (string pattern in filter.FilterPatterns)
                {
                    if (string.IsNullOrEmpty(patterns))
                    {
                        patterns = pattern ?? "";
                    }
                    else
                    {
                        patterns = patterns + ";" + pattern;
                    }
                }
                // A filter with no patterns leaves patterns null, which AppendFormat writes as
                // empty, so its section is |Description|.
                sb.AppendFormat("|{0}|{1}", filter.Description, patterns);
            }

            return sb.ToString();

        }

        #endregion Methods
    }
}
