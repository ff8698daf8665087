/*
 * Routable screen request for a roles help view that replaces the current screen. Route query
 * parameters are URL-decoded, passed to the base at once and held until OnAppearing hands them to
 * the view model once. Lifecycle events also go to the view model: after the base on appearing and
 * before it otherwise. A cancel from the view model skips the base's disappearing step.
 */
namespace ELBELIA.Alta.ViewModels;

[DorneBex.Core.ScreenMessageAttribute]
public class RolesHelpMessage : DorneBex.Mvvm.ScreenChangeMessage<RolesHelpViewModel>,
                                DorneBex.Mvvm.IRoutableScreenRequest
{
	public string RouteName { get; } = "RolesHelp";

	/// <summary>
	/// Decoded parameters waiting for the next OnAppearing; null when none are pending.
	/// </summary>
	System.Collections.Specialized.NameValueCollection _query;

	public RolesHelpMessage() :
		base(DorneBex.Mvvm.ViewContext.None)
	{
		Type = DorneBex.Mvvm.ScreenRequestType.Replace;
	}

	RolesHelpMessage(System.Uri uri) :
		base(uri)
	{
	}

	public static RolesHelpMessage Create(System.Uri uri) =>
		new(uri);

	public void ApplyQueryAttributes(System.Collections.Generic.IDictionary<string, string> parameters)
	{
		var args = new System.Collections.Specialized.NameValueCollection();
		foreach(var arg in parameters)
			args.Add(arg.Key, System.Net.WebUtility.UrlDecode(arg.Value));

		_query = args;
		// Calls the base version rather than this class's override, so the view model gets these
		// values later, from _query in OnAppearing.
		base.HandleQueryParameters(args);
	}

	sealed protected override async System.Threading.Tasks.Task OnAppearing(DorneBex.Mvvm.IViewNavigation viewHost, DorneBex.Mvvm.ViewModel.IViewModel viewModel, bool isReshow)
	{
		await base.OnAppearing(viewHost, viewModel, isReshow)
				  .ConfigureAwait(false);

		if(_query is not null)
			ViewModel.HandleQueryParameters(_query);

		// Cleared so a later reshow does not apply the same parameters again.
		_query = null;
		await ViewModel.OnAppearing(this)
					   .ConfigureAwait(false);
	}

	sealed protected override async System.Threading.Tasks.Task OnAppeared(DorneBex.Mvvm.IViewNavigation viewHost, DorneBex.Mvvm.ViewModel.IViewModel viewModel, bool isReshow)
	{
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
		// Before a view model exists, only the base gets the parameters.
		ViewModel?.HandleQueryParameters(nameValueCollection);
	}
}
