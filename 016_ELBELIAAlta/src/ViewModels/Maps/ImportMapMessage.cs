using DorneBex.Core;
using DorneBex.Core.IO;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;

namespace ELBELIA.Alta.ViewModels.Maps;

/// <summary>
/// Shows the import screen for one or more files; smart import goes through them without asking
/// when their settings validate.
/// </summary>
[ScreenMessage]
public class ImportMapMessage : ScreenChangeMessage<ImportMapViewModel>
{
    public ImportMapMessage(IEnumerable<FilePath> filesToImport, bool isSmartImport = false)
        : base(MelbevoViewContext.Maps)
    {
        FilesToImport = filesToImport?.ToList() ?? throw new ArgumentNullException(nameof(filesToImport));
        IsSmartImport = isSmartImport;
    }

    public IReadOnlyList<FilePath> FilesToImport { get; }

    public bool IsSmartImport { get; }

    protected override async Task OnAppeared(IViewNavigation viewHost, IViewModel viewModel, bool isReshow)
    {
        await base.OnAppeared(viewHost, viewModel, isReshow).ConfigureAwait(false);
        if (!isReshow)
        {
            await ViewModel!.OnAppeared(this).ConfigureAwait(false);
        }
    }
}
