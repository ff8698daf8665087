/*
 * Base class for one step of harvest setup. Subclasses supply the caption, the validity and the
 * view. The view is built on first access to View and then cached. The asynchronous interface
 * members just wrap the synchronous overrides in completed tasks.
 */
using System;
using System.Collections.Generic;
using ELBELIA.Alta.Setup;

namespace ELBELIA.Alta.Harvest
{
    public abstract class HarvestSetupViewProvider : IHarvestSetupViewProvider
    {
        private object _view;
		public abstract string Caption { get; }

		public abstract bool IsValid { get; }

	    public event EventHandler ValidityChanged;

        public virtual IReadOnlyList<IconButtonViewModel> Buttons { get; protected set; }

        protected abstract object BuildView();

	    public virtual void OnMoveNext(HarvestSetupAction args)
	    {
	    }

        System.Threading.Tasks.Task IHarvestSetupViewProvider.OnMoveNext(HarvestSetupAction args)
        {
            OnMoveNext(args);
            return System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>
        /// Goes through View, so the interface never builds a second view once the cached one
        /// exists.
        /// </summary>
        System.Threading.Tasks.Task<object> IHarvestSetupViewProvider.BuildView() => System.Threading.Tasks.Task.FromResult(View);

        public virtual void OnMovePrevious(HarvestSetupAction args)
        {
        }

	    /// <summary>
	    /// Steps stay forward-only unless a subclass overrides this.
	    /// </summary>
	    public virtual bool CanGoBack()
	    {
	        return false;
	    }

        public object View
        {
            get
            {
                return _view ?? (_view = BuildView());
            }
        }

        protected void RaiseValidityChanged()
        {
            ValidityChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class HarvestSetupAction
    {
        public bool Handled { get; set; }
    }
}
