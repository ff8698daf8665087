/*
 * Joins the template, trait, selection, visual, harvest display and lifecycle contracts: the
 * context holds the active template, the custom and harvest traits, the selected trait and which
 * harvest values show, with events when these change. UpdateTraits copies the given traits into a
 * new list and passes it to UpdateCustomTraits.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Views;
using Template = ELBELIA.Alta.Map.Template;

namespace ELBELIA.Alta.Map
{
    public interface ITemplateContext : ITemplateProvider, ITraitProvider, ITraitSelection, ITraitVisualRegistry, IHarvestDisplaySettings, ITemplateLifecycle
    {
        event EventHandler SelectedTraitChanged;
        event EventHandler<TemplateChangedEventArgs> TemplateChanged;
        event EventHandler ShowHarvestTraitChanged;
        /// <summary>
        /// The note-taking screen's name for UpdateCustomTraits: the traits chosen for the session.
        /// </summary>
        Task UpdateTraits(IList<Trait> traits) => UpdateCustomTraits(new List<Trait>(traits));
        IReadOnlyList<Trait> CustomTraits { get; }
        IReadOnlyList<Trait> HarvestTraits { get; }
        Trait SelectedTrait { get; set; }
        bool ShowMoisture { get; set; }
        bool ShowTestWeight { get; set; }
        bool ShowWeight { get; set; }
        Template Template { get; }
        /// <summary>
        /// The Can checks answer for the matching move and remove methods below.
        /// </summary>
        bool CanMoveSelectedTraitDown();
        bool CanMoveSelectedTraitUp();
        bool CanRemoveSelectedTrait();
        Trait GetCustomTraitAtIndex(int index);
        System.Windows.Media.Color GetTraitColor(Trait trait);
        Task MoveSelectedTraitDown();
        Task MoveSelectedTraitUp();
        Task RemoveSelectedTrait();

        #region Icons

        event EventHandler<CreateIconEventArgs> IconRequested;

        object CreateIcon(string name);

        #endregion

        #region Templates

        Task<Template> GetCurrentConfigurationTemplate();

        Task SetActiveTemplate(Template template);

        #endregion
    }
}
