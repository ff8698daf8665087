using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Data.SqlServerCe;
using JS.Common.Data;
using JS.Common.Data.SqlCe;

namespace ELBELIA.Alta.Storage.Map.SqlCe
{
    /// <summary>
    /// Provides access to the TraitTemplateLink table.
    /// </summary>
    public class TraitTemplateLinkTableMapper
    {
        #region Fields

        /// <summary>The name of the TraitTemplateLink TemplateName index.</summary>
        public static readonly string TemplateNameIndex = "IDX_TraitTemplateLink_TemplateName";

        /// <summary>The name of the TraitTemplateLink table.</summary>
        public static readonly string TableName = "TraitTemplateLink";

        /// <summary>
        /// These ordinals must match the TraitTemplateLink columns. The query below selects only
        /// TraitName, which puts it at reader ordinal 0.
        /// </summary>
        private const int SortOrderOrdinal = 2;
        private const int TemplateNameOrdinal = 1;
        private const int TraitNameOrdinal = 0;
        private const string SortOrderColumnName = "SortOrder";
        private const string TemplateNameColumnName = "TemplateName";
        private const string TraitNameColumnName = "TraitName";

        #endregion Fields

        #region Methods

        /// <summary>
        /// Fills an <see cref="ISettableRecord"/> with TraitTemplateLink information.
        /// </summary>
        /// <param name="record">The <see cref="ISettableRecord"/> to fill.</param>
        /// <param name="templateName">The name of the template being linked to.</param>
        /// <param name="traitName">The name of the trait ot be linked to the template.</param>
        /// <param name="sortOrder">The sort order.</param>
        public void FillRecord(ISettableRecord record, string templateName, string traitName, int sortOrder)
        {
            record.SetString(TraitNameOrdinal, traitName);
            record.SetString(TemplateNameOrdinal, templateName);
            record.SetInt32(SortOrderOrdinal, sortOrder);
        }

        /// <summary>
        /// Gets the list of trait names associated with a template.
        /// </summary>
        /// <param name="textCommand">A <see cref="SqlCeCommand"/> used to make the request.</param>
        /// <param name="templateName">The name of the template to search for.</param>
        /// <returns>A list of trait names.</returns>
        public IList<string> GetTraitNamesForTemplate(SqlCeCommand textCommand, string templateName)
        {
            var names = new List<string>();
            // Only names known in advance are formatted into the SQL. The template name is passed
            // as a parameter.
            textCommand.CommandText = String.Format(CultureInfo.InvariantCulture,
                                                    "SELECT {0} FROM {1} WHERE {2} = @templateName ORDER BY {3}",
                                                    TraitNameColumnName,
                                                    TableName,
                                                    TemplateNameColumnName,
                                                    SortOrderColumnName);

            // The parameter is added to the caller's command. If the same command is reused, this
            // call adds a second @templateName.
            textCommand.Parameters.Add("@templateName", templateName);
            // Results come back sorted by SortOrder. Rows with the same SortOrder have no fixed
            // order.
            using (var reader = textCommand.ExecuteReader())
            {
                while (reader.Read())
                {
                    names.Add(DbDataHandler.GetString(TraitNameOrdinal, reader));
                }
            }

            return names;
        }

        #endregion Methods
    }
}
