using System.Collections.Generic;
using System.Threading.Tasks;

namespace ELBELIA.Alta.Map
{
    /// <summary>
    /// Loading the template of the active map and creating templates for a harvest.
    /// </summary>
    public interface ITemplateLifecycle
    {
        Task Load();

        Task<Template> CreateTemplate(CreateTemplateArgs request);

        Task UpdateCustomTraits(IReadOnlyList<Trait> traits);
    }
}
