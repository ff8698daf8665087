using System;
using System.Threading.Tasks;
using ELBELIA.Alta.Storage.Map;

namespace ELBELIA.Alta.Map
{
    /// <summary>
    /// The template in use for the active map.
    /// </summary>
    public interface ITemplateProvider
    {
        event EventHandler<TemplateChangedEventArgs> TemplateChanged;

        Template Template { get; }

        Task<Template> GetCurrentConfigurationTemplate();

        Task SetActiveTemplate(Template template);
    }
}
