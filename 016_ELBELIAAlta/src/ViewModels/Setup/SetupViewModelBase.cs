/*
 * Drives a drill-down list of settings items of type T and tracks whether they have unsaved or
 * invalid changes. OnSelected must run first: it records the parent list, creates the
 * SettingWatcher that the dirty, invalid, save and undo members dereference, and loads the root
 * items once. SelectItem and OnNavigateBack replace Settings with one level of the hierarchy at a
 * time and keep the path down to it in _navigationStack, with the deepest level at index 0. The
 * watcher's dirty and invalid callbacks are passed on to the parent list, so state reaches the
 * level above.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using ELBELIA.Alta.Setup;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.ViewModels.Setup;

public abstract partial class SetupViewModelBase<T> : ViewModelBase, IPersistableSetupList, ISetupViewModel<T>
    where T : class, ISettingPanelItem
{
    /// <summary>
    /// Changes to the observable navigation stack are run through this dispatcher rather than
    /// applied directly.
    /// </summary>
    private readonly IAsyncDispatcher _dispatcher;

    [ObservableProperty] private bool _isSaving;

    private T? _selectedItem;
    private IEnumerable<T>? _settings;
    /// <summary>
    /// Settings holds only the level being shown, so this is what SelectItem and OnNavigateBack
    /// return to when no parent level remains.
    /// </summary>
    private IEnumerable<T>? _rootSettings; // Store the original root settings for proper navigation back
    /// <summary>
    /// Index 0 is the item whose children are shown now, and later entries are its ancestors; it is
    /// empty at the root.
    /// </summary>
    private readonly ObservableCollection<T> _navigationStack = new();

    protected SetupViewModelBase(IAsyncDispatcher dispatcher, ILoggerFactory loggerFactory) : base(loggerFactory)
    {
        _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
    }

    public IReadOnlyList<T> NavigationStack => _navigationStack;
    public SettingWatcher? SettingsWatcher { get; private set; }

    public IPersistableSetupList? Parent { get; private set; }
    ISettingPanelItem? IParentedSettingPanelItem.Parent => Parent as ISettingPanelItem;

    /// <summary>
    /// Both throw until OnSelected has created the watcher.
    /// </summary>
    public bool IsDirty => SettingsWatcher!.IsDirty;
    public bool IsInvalid => SettingsWatcher!.IsInvalid;

    [RelayCommand]
    public async Task Save()
    {
        // The finally block clears IsSaving and refreshes the commands even when the watcher or
        // OnSave throws.
        try
        {
            IsSaving = true;
            await SettingsWatcher!.Save();
            await OnSave();
        }
        finally
        {
            IsSaving = false;
            InvalidateCommands();
        }
    }

    [RelayCommand(CanExecute = nameof(CanUndo))]
    public void Undo()
    {
        SettingsWatcher!.Undo();
        OnUndo();

        InvalidateCommands();
    }

    public void AddDirtyChild(IPersistableSetupItem child) => SettingsWatcher!.AddDirtyChild(child);
    public void AddInvalidChild(IPersistableSetupItem child) => SettingsWatcher!.AddInvalidChild(child);
    public void RemoveDirtyChild(IPersistableSetupItem child) => SettingsWatcher!.RemoveDirtyChild(child);
    public void RemoveInvalidChild(IPersistableSetupItem child) => SettingsWatcher!.RemoveInvalidChild(child);

    ISettingPanelItem ISetupViewModel.SelectedItem => SelectedItem!;
    public IEnumerable<T>? Settings
    {
        get => _settings;
        private set => SetProperty(ref _settings, value);
    }
    IEnumerable<ISettingPanelItem>? ISetupViewModel.Settings => Settings;
    public T? SelectedItem
    {
        get => _selectedItem;
        private set => SetProperty(ref _selectedItem, value);
    }


    protected void UpdateSelectedItem(T? selectedItem)
    {
        SelectedItem = selectedItem;
    }

    [RelayCommand]
    public async Task SelectItem(T item)
    {
        // A null item clears the selection but leaves the current level and the stack as they are.
        if (item is null)
        {
            UpdateSelectedItem(default);

            await OnSelectedItemChanged(SelectedItem!);
            InvalidateCommands();
            return;
        }

        if (Settings!.Contains(item))
        {
            // Picking a container drills into it: it goes on top of the stack, its children become
            // the shown level, and it stays selected.
            if (item.HasChildren)
            {
                _dispatcher.Invoke(() => _navigationStack.Insert(0, item));

                Settings = item.Children.OfType<T>().ToList();
            }

            UpdateSelectedItem(item);
        }
        else
        {
            // The item isn't in the current collection, so find it and reconstruct navigation path
            var path = FindItemInRoot(item);
            // When no match is found under the root, the level, stack and selection stay
            // unchanged, and the current selection is notified again.
            if (path is not null)
            {
                _dispatcher.Invoke(() =>
                {
                    _navigationStack.Clear();
                    foreach (var navItem in path)
                    {
                        // The path runs from the root downward, so inserting each entry at index 0
                        // puts the direct parent on top. For example, the path [B, C] becomes the
                        // stack [C, B].
                        _navigationStack.Insert(0, navItem);
                    }
                });

                // The last path entry is the direct parent. An empty path means a root-level item,
                // which restores the root settings here.
                var parent = path.LastOrDefault();
                Settings = parent?.Children.OfType<T>().ToList() ?? _rootSettings!;

                // Find the actual item in the new collection
                item = Settings.FirstOrDefault(i => string.Equals(i.Name, item.Name, StringComparison.OrdinalIgnoreCase)) ?? item;
                UpdateSelectedItem(item);
            }
        }

        await OnSelectedItemChanged(SelectedItem!);
        InvalidateCommands();
    }

    /// <summary>
    /// This returns the target's ancestors from the root downward, which is empty for a root-level
    /// item, or null when the root is not loaded or nothing matches.
    /// </summary>
    private List<T>? FindItemInRoot(T target)
    {
        if (_rootSettings is null) return null;

        var path = new List<T>();
        var found = FindItemInList(_rootSettings, target, path);
        return found ? path : null;
    }

    private static bool FindItemInList(IEnumerable<T> list, T target, List<T> path)
    {
        foreach (var item in list)
        {
            // The search is depth-first and stops at the first item that is the same instance or
            // has an equal name ignoring case. For example, with root [A, B] and B holding [C, D],
            // searching for D adds and removes A, then keeps B and returns the path [B].
            if (ReferenceEquals(item, target) || string.Equals(item.Name, target.Name, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            path.Add(item);
            if (item.HasChildren)
            {
                var children = item.Children.OfType<T>().ToList();
                if (children.Count > 0 && FindItemInList(children, target, path))
                {
                    return true;
                }
            }
            // This backtracks: it removes the item when the target was not found beneath it.
            path.RemoveAt(path.Count - 1);
        }
        return false;
    }

    Task ISetupViewModel.SelectItem(ISettingPanelItem item) => SelectItem((T)item);
    ICommand ISetupViewModel.SelectItemCommand => SelectItemCommand;

    protected abstract IEnumerable<T> GetRootSettings();

    public async Task OnSelected(IPersistableSetupList? parent)
    {
        Parent = parent;

        // A new watcher is created only when none exists or its Parent is not the new parent. The
        // old one is disposed first, and its callbacks would throw if it still fired.
        if (SettingsWatcher is null || !ReferenceEquals(SettingsWatcher.Parent, Parent))
        {
            SettingsWatcher?.Dispose();
            SettingsWatcher = new SettingWatcher(this, OnDirtyChanged, OnInvalidChanged);
        }

        await OnSelected();
        InvalidateCommands();
    }

    public abstract string Title { get; }

    public abstract string SubTitle { get; }

    public abstract IEnumerable<DorneBex.Wpf.ViewModels.IconButtonViewModel> Buttons { get; }

    public virtual async Task OnNavigateBack(BackNavigationArgs args)
    {
        // Navigate back within hierarchy levels
        if (_navigationStack.Count > 0)
        {
            _dispatcher.Invoke(() => _navigationStack.RemoveAt(0));

            // Navigate to next level in stack or root
            var parent = _navigationStack.FirstOrDefault();
            // After the pop, the new top item's children are shown and that item is selected. An
            // empty stack restores the root level and selects nothing.
            Settings = parent?.Children.OfType<T>().ToList() ?? _rootSettings;

            UpdateSelectedItem(parent);

            // Trigger OnSelectedItemChanged for the newly selected item to load its data
            await OnSelectedItemChanged(SelectedItem!);

            // Nothing is marked handled at the root, so the caller can handle the back navigation
            // itself.
            args.Handled = true;
            args.DidNavigate = true;
        }
    }

    protected void ReloadSettings()
    {
        // Reloading always returns to the root level and empties the stack.
        _rootSettings = GetRootSettings(); // Store root settings for navigation back
        _navigationStack.Clear();
        Settings = _rootSettings;

        InvalidateCommands();
    }

    protected virtual async ValueTask OnSelectedItemChanged(T item)
    {
        if (item is null) return;

        await item.OnSelected();
    }

    protected virtual bool CanUndo() => true;

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (!disposing) return;

        Buttons?.ForEach(b => b.Dispose());
        // Only the items of the level currently shown are disposed here.
        Settings?.ForEach(s => s.Dispose());
    }

    protected virtual void OnDirtyChanged(SettingWatcher watcher)
    {
        // A callback from any watcher other than the current one is rejected, for example one
        // replaced in OnSelected.
        if (!ReferenceEquals(watcher, SettingsWatcher))
        {
            throw new InvalidOperationException();
        }

        if (Parent is not null)
        {
            if (watcher.IsDirty)
            {
                Parent.AddDirtyChild(this);
            }
            else
            {
                Parent.RemoveDirtyChild(this);
            }
        }

        OnPropertyChanged(nameof(IsDirty));
        InvalidateCommands();
    }

    protected virtual void OnInvalidChanged(SettingWatcher watcher)
    {
        if (!ReferenceEquals(watcher, SettingsWatcher))
        {
            throw new InvalidOperationException();
        }

        if (Parent is not null)
        {
            if (watcher.IsInvalid)
            {
                Parent.AddInvalidChild(this);
            }
            else
            {
                Parent.RemoveInvalidChild(this);
            }
        }

        OnPropertyChanged(nameof(IsInvalid));
        InvalidateCommands();
    }

    protected virtual Task OnSave()
    {
        return Task.CompletedTask;
    }

    protected virtual Task OnSelected()
    {
        // The root is loaded lazily on the first selection only. Later selections keep the current
        // level and stack.
        if (_rootSettings is null) ReloadSettings();

        return Task.CompletedTask;
    }

    protected virtual void OnUndo()
    {
    }

    protected virtual void InvalidateCommands()
    {
        Buttons?.ForEach(b => b.Command.InvalidateCanExecute());
        SaveCommand.InvalidateCanExecute();
        UndoCommand.InvalidateCanExecute();
    }
}
