using System;
using System.Collections.Generic;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Views;
using Template = ELBELIA.Alta.Map.Template;

namespace ELBELIA.Alta.Map
{
    /// <summary>
    /// The active template: custom and harvest traits, their order, icons and colours.
    /// </summary>
    public interface ITemplateContext
    {
        event EventHandler SelectedTraitChanged;
        event EventHandler<TemplateChangedEventArgs> TemplateChanged;
        event EventHandler ShowHarvestTraitChanged;
        /// <summary>
        /// Custom traits are the ones indexed by GetCustomTraitAtIndex.
        /// </summary>
        IList<Trait> CustomTraits { get; }
        IList<Trait> HarvestTraits { get; }
        Trait SelectedTrait { get; set; }
        bool ShowMoisture { get; set; }
        bool ShowTestWeight { get; set; }
        bool ShowWeight { get; set; }
        Template Template { get; }
        string TemplateName { get; }
        void AddTraits(IEnumerable<Trait> newTraits);
        /// <summary>
        /// Call the Can methods before the matching Move or Remove on the selected trait.
        /// </summary>
        bool CanMoveSelectedTraitDown();
        bool CanMoveSelectedTraitUp();
        bool CanRemoveSelectedTrait();
        Trait GetCustomTraitAtIndex(int index);
        System.Windows.Media.Color GetTraitColor(Trait trait);
        void MoveSelectedTraitDown();
        void MoveSelectedTraitUp();
        void RemoveSelectedTrait();
        void UpdateTraits(IList<Trait> traits);

        #region Icons

        /// <summary>
        /// Lets subscribers supply icons that are not registered.
        /// </summary>
        event EventHandler<CreateIconEventArgs> IconRequested;

        object CreateIcon(string name);
        void RegisterTraitIcon(string traitName, ButtonIcons icon);
        /// <summary>
        /// A factory overload so that each request can build a new icon object.
        /// </summary>
        void RegisterTraitIcon(string traitName, Func<object> iconCreator);
        void RegisterTraitColor(string traitName, System.Windows.Media.Brush color);

        #endregion

        #region Templates

        /// <summary>
        /// Template naming and creation are handed to subscribers through these events.
        /// </summary>
        event EventHandler<TemplateNameEventArgs> TemplateNameRequested;
        event EventHandler<CreateTemplateArgs> TemplateCreationRequested;

        Template CreateTemplate(CreateTemplateArgs args);

        Template GetCurrentConfigurationTemplate();

        void SetActiveTemplate(Template template);

        #endregion
    }
}
