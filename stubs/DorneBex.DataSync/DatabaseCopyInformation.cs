// Stands in for DorneBex.DataSync.DatabaseCopyInformation (the maker's data sync library): what a database copy copies, and for whom.
using DorneBex.DataSync.Model;
using DorneBex.DataSync.Template;

namespace DorneBex.DataSync;

public record DatabaseCopyInformation(string SourcePath, string DestinationPath, TemplateInfo TemplateInfo, IProjectUser ProjectUser);
