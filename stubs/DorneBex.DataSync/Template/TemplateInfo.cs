// Stands in for DorneBex.DataSync.Template.TemplateInfo (the maker's data sync library): the template a project database was made from.
namespace DorneBex.DataSync.Template;

public record TemplateInfo(string Name)
{
    public string? Color { get; init; }

    public int? Icon { get; init; }
}
