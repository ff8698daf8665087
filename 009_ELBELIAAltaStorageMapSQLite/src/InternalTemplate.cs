/*
 * Persists a template's name and description as a row of the "Templates" table, keyed by name. On
 * reading, Name goes through the Template constructor and Description is set afterwards.
 */
using ELBELIA.Alta.Map;

using SQLite;

namespace ELBELIA.Alta.Storage.Map.SQLite
{
    [Table("Templates")]
    internal class InternalTemplate
    {
        [MaxLength(200)]
        public string Description { get; set; }

        [MaxLength(50)]
        [PrimaryKey]
        public string Name { get; set; }

        public static InternalTemplate FromTemplate(Template template)
        {
            return new InternalTemplate
            {
                Description = template.Description,
                Name = template.Name
            };
        }

        public Template ToTemplate()
        {
            return new Template(Name)
            {
                Description = Description
            };
        }
    }
}
