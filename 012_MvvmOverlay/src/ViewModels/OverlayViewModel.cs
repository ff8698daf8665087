/*
 * Base for overlay view models: the untyped IOverlayViewModel.OnLoad casts the message to T and
 * forwards it to the typed abstract OnLoad.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using ELBELIA.Alta.Views;

namespace Mvvm.Overlay.ViewModels
{
	public abstract class OverlayViewModel<T> : ViewModelBase, IOverlayViewModel<T> where T : IOverlayMessage
	{
		public abstract void OnLoad(T msg);

#region IOverlayViewModel Member

		void IOverlayViewModel.OnLoad(IOverlayMessage msg)
		{
			OnLoad((T)msg);
		}

#endregion
	}
}
