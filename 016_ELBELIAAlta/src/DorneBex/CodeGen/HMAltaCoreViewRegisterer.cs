using DorneBex.Mvvm;

namespace DorneBex.CodeGen {
	/// <summary>
	/// The view registerer of the app core (ELBELIA.Alta.Core). Its views are created by its own
	/// setup providers through the older ELBELIA.Alta.Views factory, so it has no view model and
	/// view pair to register here.
	/// </summary>
	public sealed class HMAltaCoreViewRegisterer : IViewRegisterer {
		public void RegisterViews(IViewFactory factory) {
		}
	}
}
