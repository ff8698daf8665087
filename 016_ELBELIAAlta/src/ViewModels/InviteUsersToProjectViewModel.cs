/*
 * Drives a screen where the user picks people to invite to a cloud project. On appearing, it
 * stores the project name and starts a background load of users from each subscription on the
 * refreshed account. Each loaded user is wrapped in a CloudUserItem whose click callback is
 * UpdateSelection. _allUsers holds every item, while FilteredUsers holds what survives the
 * selected-only filter and the search text. Search text is mirrored into the validated
 * PossibleEmail, so an address that matches nobody can be added directly. Every change ends in
 * Invalidate, which re-raises the computed properties, and SelectOk writes the selected users back
 * to the message and hides the screen.
 */
using AsyncAwaitBestPractices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ELBELIA.Alta.Licensing;
using ELBELIA.Alta.Properties;
using DorneBex.Core;
using DorneBex.DataSync;
using DorneBex.Licensing.Model;
using DorneBex.Licensing.Subscription.Interfaces;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf.ViewModels;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Net.Http;

namespace ELBELIA.Alta.ViewModels
{
    [Injectable(InjectAs.Transient)]
    public partial class InviteUsersToProjectViewModel : ScreenViewModel<InviteUsersToProjectMessage>
    {
        private readonly IAccountManager _accountManager;
        private readonly ICloudProjectManager _cloudProjectManager;
        private readonly ICloudProjectUsersManager _cloudProjectUsersManager;
        private readonly IAsyncDispatcher _dispatcher;
        private readonly ILoggerFactory _loggerFactory;
        /// <summary>
        /// Master list of every item, replaced wholesale when loading finishes and appended to by
        /// AddUserByEmail; selection state lives on these items, not on FilteredUsers.
        /// </summary>
        private List<CloudUserItem> _allUsers = new();
        private string _currentUserEmail = null!;
        [ObservableProperty]
        private bool _filterSelected;
        [ObservableProperty]
        private ObservableCollection<CloudUserItem> _filteredUsers = new();
        /// <summary>
        /// Re-entry guard: while one add is running, a second call to AddUserByEmail returns at
        /// once.
        /// </summary>
        private bool _isAddingUser;
        [ObservableProperty]
        private bool _isBusy;
        /// <summary>
        /// These attributes make GetErrors report an error for an empty or malformed address, which
        /// keeps AddUserByEmailCommand disabled through CanAddUserByEmail.
        /// </summary>
        [NotifyDataErrorInfo, Required(AllowEmptyStrings = false), EmailAddress]
        [ObservableProperty]
        private string _possibleEmail = string.Empty;
        private string _projectName = string.Empty;
        [ObservableProperty]
        private string _searchText = string.Empty;

        public InviteUsersToProjectViewModel(
            IAccountManager accountManager,
            ICloudProjectManager cloudProjectManager,
            ICloudProjectUsersManager cloudProjectUsersManager,
            IAsyncDispatcher dispatcher,
            ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            _accountManager = accountManager.ThrowIfNull(nameof(accountManager));
            _cloudProjectManager = cloudProjectManager.ThrowIfNull(nameof(cloudProjectManager));
            _cloudProjectUsersManager = cloudProjectUsersManager.ThrowIfNull(nameof(cloudProjectUsersManager));
            _dispatcher = dispatcher.ThrowIfNull(nameof(dispatcher));
            _loggerFactory = loggerFactory.ThrowIfNull(nameof(loggerFactory));
        }

        public string ProjectName
        {
            get => _projectName;
            private set => SetProperty(ref _projectName, value);
        }

        /// <summary>
        /// Counts over all users, including ones the current search hides.
        /// </summary>
        public int NumberOfSelectedUsers => _allUsers.Count(x => x.IsSelected);

        /// <summary>
        /// For example, typing a full address that matches no loaded user shows the add-by-email
        /// row.
        /// </summary>
        public bool ShowAddUserByEmail => !string.IsNullOrWhiteSpace(PossibleEmail) && !FilteredUsers.Any();

        public bool HasSelected => NumberOfSelectedUsers > 0;

        public bool ShowEmptyMessage => string.IsNullOrWhiteSpace(SearchText) && !FilteredUsers.Any();

        /// <summary>
        /// True only when something is listed and every user is selected; ToggleBulkSelection reads
        /// it to decide whether to select all or none.
        /// </summary>
        public bool ShowSelectNone => FilteredUsers.Any() && !_allUsers.Any(x => !x.IsSelected);

        public bool ShowSelectionToggle => string.IsNullOrWhiteSpace(SearchText) && _allUsers.Count > 0;

        [RelayCommand]
        private async Task SelectOk()
        {
            // Every selected user is returned, including those the current search hides, as the
            // selection count shows.
            Message.SelectedUsers = _allUsers.Where(x => x.IsSelected).ToList();
            await Message.TryHide();
        }

        public override Task OnAppearing(InviteUsersToProjectMessage message)
        {
            ProjectName = message.ProjectName;
            TryFetchSubscriptionUsers();
            // Validating up front gives the empty PossibleEmail its Required error, so the add
            // command starts disabled.
            ValidateAllProperties();
            return base.OnAppearing(message);
        }

        private void TryFetchSubscriptionUsers()
        {
            IsBusy = true;
            // The load runs on a worker thread and is not awaited, so OnAppearing returns
            // immediately while IsBusy covers the wait.
            Task.Run(async () =>
            {
                var progress = new ProgressMessage(Resource.InviteUsersToProjectViewModel_Loading_users);
                var subscriptionUsers = new List<CloudUser>();

                var availableSubscriptions = await GetAvailableSubscriptions();

                Exception? lastError = null;
                try
                {
                    await progress.Show().ConfigureAwait(false);
                    // A failed subscription is logged and skipped, and only the first error is
                    // kept. With two subscriptions where one fails, the other's users still appear
                    // and no toast is shown; the warning appears only when nothing loaded at all.
                    foreach (var availableSubscription in availableSubscriptions)
                    {
                        try
                        {
                      var users = await _cloudProjectUsersManager.GetSubscriptionUsers(availableSubscription);
                        subscriptionUsers.AddRange(users);
                        }
                        catch (HttpRequestException ex)
                        {
                            Logger.LogWarning(ex, "Failed to get users in subscription");
                            if (lastError == null)
                            {
                                lastError = ex;
                            }
                        }
                    }

                    // Distinct collapses users who belong to several subscriptions, using
                    // CloudUser's own equality.
                    subscriptionUsers = subscriptionUsers.Distinct().ToList();

                    if (subscriptionUsers.Count == 0 && lastError != null)
                    {
                        await ToastNotification.ShowWarning(Resource.InviteUsersToProjectViewModel_Failed_to_load_the_users_that_share_your_organization);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Failed to load subscription users");
                    await ToastNotification.ShowError(
                        Resource.InviteUsersToProjectViewModels_Subscription_users_could_not_be_loaded__You_may_need_to_sign_in_to_your_account_again_);
                }
                finally
                {
                    await progress.TryHide().ConfigureAwait(false);
                    IsBusy = false;
                }

                // Built after the finally block, so a failed load still leaves an empty, usable
                // list rather than stale items.
                _allUsers = subscriptionUsers.Any()
                    ? subscriptionUsers.Select(x => new CloudUserItem(x, UpdateSelection, _loggerFactory)).ToList()
                    : new();

                // The first listing sorts by display name only; FilterUsers later also puts
                // external users first.
                FilteredUsers = new(_allUsers.OrderBy(x => x.User.DisplayName));
                Invalidate();
            })
            .SafeFireAndForget();
        }

        private async Task<IReadOnlyList<string>> GetAvailableSubscriptions()
        {
            if ((await _accountManager.RefreshActiveUserAccount())
                is UserAccount { LicenseAssignments: not null } account)
            {
                // Duplicate subscription ids are removed so each subscription is fetched once. A
                // null account or null assignments yields an empty list, and then no users load.
                return account.LicenseAssignments.Select(x => x.SubscriptionId).Distinct().ToList();
            }

            return Array.Empty<string>();
        }

        private void UpdateSelection(IconButtonViewModel item)
        {
            if (item is CloudUserItem user)
            {
                user.IsSelected = !user.IsSelected;

                // In selected-only mode, a deselected user leaves the view immediately. When the
                // last selection goes, turning FilterSelected off runs OnFilterSelectedChanged and
                // restores the full list.
                if (!user.IsSelected && FilterSelected)
                {
                    FilteredUsers.Remove(user);

                    if (!HasSelected)
                    {
                        FilterSelected = false;
                    }
                }

                Invalidate();
            }
        }

        private void FilterUsers()
        {
            // The selected-only filter is applied before the text search, so both narrow together.
            var users = FilterSelected ? _allUsers.Where(x => x.IsSelected).ToList() : _allUsers;

            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                // This is a case-insensitive substring match on either field; for example, "ann"
                // matches a display name of "Anna".
                users = users.Where(x =>
                    x.User.DisplayName.ToLowerInvariant().Contains(SearchText.ToLowerInvariant()) ||
                    x.User.Email.ToLowerInvariant().Contains(SearchText.ToLowerInvariant())).ToList();
            }

            // Replaces the list only when the set of matches changes, via the dispatcher so the bound
            // collection is swapped on the UI thread; external users sort first, then by display
            // name. A search that yields the same set keeps the old list.
            if (FilteredUsers.Count != users.Count || FilteredUsers.Except(users).Any())
            {
                _dispatcher.BeginInvoke(() =>
                {
                    FilteredUsers = new(users.OrderBy(x => !x.IsExternal).ThenBy(x => x.User.DisplayName));
                    Invalidate();
                });
                return;
            }

            Invalidate();
        }

        /// <summary>
        /// Adds the typed address as an external user, selected, and clears the search.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanAddUserByEmail))]
        private void AddUserByEmail()
        {
            if (_isAddingUser)
            {
                return;
            }

            _isAddingUser = true;
            try
            {
                // The new item starts selected, so the count rises at once. Clearing SearchText
                // fires OnSearchTextChanged, which empties PossibleEmail; that brings back its
                // validation error and disables the command again.
                _allUsers.Add(new CloudUserItem(PossibleEmail, UpdateSelection, _loggerFactory) { IsSelected = true });
                SearchText = string.Empty;
                FilterUsers();
                Invalidate();
            }
            finally
            {
                _isAddingUser = false;
            }
        }

        /// <summary>
        /// Any validation error on PossibleEmail, including an empty value, disables adding.
        /// </summary>
        private bool CanAddUserByEmail() => !GetErrors(nameof(PossibleEmail)).Any();

        [RelayCommand]
        private Task ToggleBulkSelection()
        {
            // With 3 users and 1 selected, ShowSelectNone is false and expectedValue is true, so
            // the 2 unselected users become selected. When all are selected, every user is cleared
            // instead.
            var selectNone = ShowSelectNone;
            var expectedValue = !selectNone;
            var users = _allUsers.Where(x => x.IsSelected == !expectedValue).ToArray();
            if (users.Any())
            {
                users.ForEach(x => x.IsSelected = expectedValue);
            }
            
            FilterUsers();
            // Leaving selected-only mode after clearing everything prevents the view from being
            // stuck on an empty list.
            if (HasSelected == false)
            {
                FilterSelected = false;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// The computed properties have no backing fields, so nothing else raises their change
        /// notifications. Every selection or list change must end here, or the bindings and the add
        /// command's enabled state go stale.
        /// </summary>
        private void Invalidate()
        {
            AddUserByEmailCommand.InvalidateCanExecute();
            OnPropertyChanged(nameof(NumberOfSelectedUsers));
            OnPropertyChanged(nameof(HasSelected));
            OnPropertyChanged(nameof(ShowAddUserByEmail));
            OnPropertyChanged(nameof(ShowEmptyMessage));
            OnPropertyChanged(nameof(ShowSelectionToggle));
            OnPropertyChanged(nameof(ShowSelectNone));
        }

        [RelayCommand]
        private async Task Cancel()
        {
            // Pending selections would be lost, so the user must confirm: Yes hides the screen and
            // No leaves it open.
            if (NumberOfSelectedUsers > 0)
            {
                await UserNotification.ShowWarning(Resource.InviteUsersToProjectViewModel_Users_haven_t_been_invited_yet__Are_you_sure_you_want_to_cancel_, string.Empty, NotificationAction.ForAction(async () => await Message.TryHide(), Resource.Yes), NotificationAction.NoOp(Resource.No));
            }
            else
            {
                await Message.TryHide().ConfigureAwait(false);
            }
        }

        partial void OnFilterSelectedChanged(bool value)
        {
            FilterUsers();
            Invalidate();
        }

        partial void OnSearchTextChanged(string value)
        {
            // Copying the search text into PossibleEmail runs its validation, so the same box
            // serves both searching and adding by email.
            PossibleEmail = value;
            FilterUsers();
            Invalidate();
        }
    }
}
