/*
 * Routable screen request for choosing the roles of project users, replacing the current screen.
 * Requests built in code carry optional storage info and a required non-empty user list. Requests
 * built from a Uri through Create carry neither and read route query parameters instead. Those
 * parameters are URL-decoded, given to the base at once and held until OnAppearing passes them to
 * the view model once. Callers can await WaitForCompletion to resume after the screen hides.
 * Lifecycle events are forwarded to the view model, and a cancel from its OnDisappearing skips the
 * base step.
 */
namespace ELBELIA.Alta.ViewModels;

[DorneBex.Core.ScreenMessage]
public class SelectProjectUserRolesMessage : DorneBex.Mvvm.ScreenChangeMessage<SelectProjectUserRolesViewModel>,
											 DorneBex.Mvvm.IRoutableScreenRequest
{
	public string RouteName { get; } = "SelectProjectUserRoles";

	/// <summary>
	/// Throws ArgumentNullException for a null list and InvalidOperationException for an empty one;
	/// storageInfo may be null, as the other constructor passes it.
	/// </summary>
	public SelectProjectUserRolesMessage(DorneBex.DataSync.LocalStorageInfo storageInfo, System.Collections.Generic.IReadOnlyList<DorneBex.DataSync.Model.IProjectUser> projectUsers) :
		base(DorneBex.Mvvm.ViewContext.None)
	{
		Type = DorneBex.Mvvm.ScreenRequestType.Replace;
		StorageInfo = storageInfo;
		ProjectUsers = projectUsers ?? throw new System.ArgumentNullException(nameof(projectUsers));
		if(projectUsers.Count is 0)
			throw new System.InvalidOperationException("At least 1 project user (the owner) must be specified");
	}

	public SelectProjectUserRolesMessage(System.Collections.Generic.IReadOnlyList<DorneBex.DataSync.Model.IProjectUser> projectUsers) :
		this(null, projectUsers)
	{
	}

	public bool HasCompleted { get; set; }

	/// <summary>
	/// Completes once the screen was closed, by its buttons or its window's close button.
	/// </summary>
	public System.Threading.Tasks.Task WaitForCompletion() => WaitUntilHidden();
	public bool IsNewlyUploadedProject { get; set; }

	public DorneBex.DataSync.LocalStorageInfo StorageInfo { get; }
	/// <summary>
	/// The public setter bypasses the constructor's null and empty checks, so only the first value
	/// is sure to hold at least one user.
	/// </summary>
	public System.Collections.Generic.IReadOnlyList<DorneBex.DataSync.Model.IProjectUser> ProjectUsers { get; set; }

	System.Collections.Specialized.NameValueCollection _query;

	SelectProjectUserRolesMessage(System.Uri uri) :
		base(uri)
	{
	}

	public static SelectProjectUserRolesMessage Create(System.Uri uri) =>
		new(uri);

	public void ApplyQueryAttributes(System.Collections.Generic.IDictionary<string, string> parameters)
	{
		var args = new System.Collections.Specialized.NameValueCollection();
		foreach(var arg in parameters)
			args.Add(arg.Key, System.Net.WebUtility.UrlDecode(arg.Value));

		_query = args;
		// Calls the base version, not this class's override, so the view model gets these values
		// only through _query on appearing.
		base.HandleQueryParameters(args);
	}

	sealed protected override async System.Threading.Tasks.Task OnAppearing(DorneBex.Mvvm.IViewNavigation viewHost, DorneBex.Mvvm.ViewModel.IViewModel viewModel, bool isReshow)
	{
		await base.OnAppearing(viewHost, viewModel, isReshow)
				  .ConfigureAwait(false);

		if(_query is not null)
			ViewModel.HandleQueryParameters(_query);

		// Cleared so a reshow does not apply the same parameters twice.
		_query = null;
		await ViewModel.OnAppearing(this)
					   .ConfigureAwait(false);
	}

	sealed protected override async System.Threading.Tasks.Task OnAppeared(DorneBex.Mvvm.IViewNavigation viewHost, DorneBex.Mvvm.ViewModel.IViewModel viewModel, bool isReshow)
	{
		// The view model is told before the base, the reverse of the order in OnAppearing.
		await ViewModel.OnAppeared(this).ConfigureAwait(false);
		await base.OnAppeared(viewHost, viewModel, isReshow)
				  .ConfigureAwait(false);
	}

	sealed protected override async System.Threading.Tasks.Task OnDisappeared(DorneBex.Mvvm.IViewNavigation viewHost)
	{
		if(ViewModel is not null)
			await ViewModel.OnDisappeared(this)
						   .ConfigureAwait(false);

		await base.OnDisappeared(viewHost)
				  .ConfigureAwait(false);
	}

	sealed protected override async System.Threading.Tasks.Task OnDisappearing(DorneBex.Mvvm.IViewNavigation viewHost, DorneBex.Mvvm.ViewModel.IViewModel viewModel, bool isReshow, System.ComponentModel.CancelEventArgs cancelEventArgs)
	{
		if(ViewModel is not null)
		{
			await ViewModel.OnDisappearing(this, cancelEventArgs)
						   .ConfigureAwait(false);

			if(cancelEventArgs.Cancel)
				return;
		}

		await base.OnDisappearing(viewHost, viewModel, isReshow, cancelEventArgs)
				  .ConfigureAwait(false);
		if(cancelEventArgs.Cancel)
			return;
	}

	protected override void HandleQueryParameters(System.Collections.Specialized.NameValueCollection nameValueCollection)
	{
		base.HandleQueryParameters(nameValueCollection);
		// While no view model exists, only the base receives the parameters.
		ViewModel?.HandleQueryParameters(nameValueCollection);
	}
}
