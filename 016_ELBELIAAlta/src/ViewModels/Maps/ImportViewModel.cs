using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.ComponentModel;
using DorneBex.Core.IO;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using ELBELIA.Alta.Properties;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.ViewModels.Maps;

/// <summary>
/// Base of the view models that finish the import of one file, shown inside the import screen.
/// </summary>
public abstract partial class ImportViewModel : ViewModelBase
{
    private IView? _view;

    [ObservableProperty]
    private string _mapName = string.Empty;

    [ObservableProperty]
    private string _description = string.Empty;

    [ObservableProperty]
    private string _errorMessage = string.Empty;

    protected ImportViewModel(ImportMapViewModel parent, ILoggerFactory loggerFactory)
        : base(loggerFactory)
    {
        Parent = parent ?? throw new ArgumentNullException(nameof(parent));
        ViewFactory = parent.ViewFactory;
    }

    protected ImportMapViewModel Parent { get; }

    protected IViewFactory ViewFactory { get; }

    /// <summary>
    /// The view of this import, created once.
    /// </summary>
    public IView View => _view ??= CreateView();

    public abstract bool CanProceed();

    protected abstract IView CreateView();

    /// <summary>
    /// Imports the file with the settings made; false when it could not start.
    /// </summary>
    public abstract Task<bool> Proceed(FilePath importFile);

    /// <summary>
    /// Called when the import screen closes; a view model may cancel the closing.
    /// </summary>
    public virtual void OnClose(CancelEventArgs cancelArgs)
    {
    }

    /// <summary>
    /// Fails for a blank name, a name an existing map has, or a setting that does not validate,
    /// and sets ErrorMessage.
    /// </summary>
    public virtual bool ValidateConfiguration()
    {
        if (string.IsNullOrWhiteSpace(MapName))
        {
            ErrorMessage = Resource.NewMapViewModel_this_Map_Name_Required;
            return false;
        }

        if (Parent.ExistingMapNames.Contains(MapName.Trim()))
        {
            ErrorMessage = Resource.ImportToolboxViewModel_MapNameTextBox_Map_name_already_exists;
            return false;
        }

        var errors = new List<ValidationResult>();
        Validator.TryValidateObject(this, new ValidationContext(this), errors, validateAllProperties: true);
        ErrorMessage = string.Join(Environment.NewLine, errors.Select(e => e.ErrorMessage));
        return errors.Count == 0;
    }
}
