using System.Data;

using ELBELIA.Alta.Map;

using JS.Common.Data;
using JS.Common.Data.SqlCe;

namespace ELBELIA.Alta.Storage.Map.SqlCe
{
    /// <summary>
    /// Provides mapping of the Template table in a SQL Server Compact database.
    /// </summary>
    public class TemplateTableMapper
    {
        #region Fields

        /// <summary>The name of the Template primary key.</summary>
        public static readonly string PrimaryKey = "PK_Template_Name";

        /// <summary>The name of the Template table.</summary>
        public static readonly string TableName = "Template";

        /// <summary>
        /// These ordinals must match the Template column order: Name, Description.
        /// </summary>
        private const int DescriptionOrdinal = 1;
        private const int NameOrdinal = 0;

        #endregion Fields

        #region Methods

        /// <summary>
        /// Converts an <see cref="IDataRecord"/> into a <see cref="Template"/>.
        /// </summary>
        /// <param name="record">An <see cref="IDataRecord"/> to convert.</param>
        /// <returns>A <see cref="Template"/> corresponding to the record.</returns>
        public Template ConvertRecord(IDataRecord record)
        {
            string name = DbDataHandler.GetString(NameOrdinal, record);
            string description = DbDataHandler.GetString(DescriptionOrdinal, record);

            return new Template(name)
            {
                Description = description
            };
        }

        /// <summary>
        /// Fills in a <see cref="ISettableRecord"/> with information from a <see cref="Template"/>.
        /// </summary>
        /// <param name="record">A <see cref="ISettableRecord"/> to fill.</param>
        /// <param name="template">A <see cref="Template"/> containing information to save.</param>
        public void FillRecord(ISettableRecord record, Template template)
        {
            // Name is the primary key. Writing it on an existing record changes the key.
            record.SetString(NameOrdinal, template.Name);
            record.SetString(DescriptionOrdinal, template.Description);
        }

        #endregion Methods
    }
}
