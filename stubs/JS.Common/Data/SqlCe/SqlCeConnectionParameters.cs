// Stand-in for the maker's JS.Common.Data.SqlCe: the SQL Server Compact connection settings.
using System.Globalization;
using System.Text;

namespace JS.Common.Data.SqlCe
{
    public enum SqlCeFileMode
    {
        NoEncryption
    }

    public class SqlCeConnectionParameters
    {
        public int? MaxBufferSize { get; set; }

        public int? MaxDatabaseSize { get; set; }

        public SqlCeFileMode FileMode { get; set; }

        public string GetConnectionString(string file)
        {
            var builder = new StringBuilder("Data Source=").Append(file).Append(';');
            if (MaxBufferSize.HasValue)
            {
                builder.AppendFormat(CultureInfo.InvariantCulture, "Max Buffer Size={0};", MaxBufferSize.Value);
            }
            if (MaxDatabaseSize.HasValue)
            {
                builder.AppendFormat(CultureInfo.InvariantCulture, "Max Database Size={0};", MaxDatabaseSize.Value);
            }
            return builder.ToString();
        }
    }
}
