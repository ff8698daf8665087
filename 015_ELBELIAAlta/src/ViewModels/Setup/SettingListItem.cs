/*
 * Wraps a single setup view of type T as a leaf node in the setup tree, with no children of its
 * own. Its dirty and invalid state, Save and Undo are all delegated to an IPersistableViewModel.
 * That view model is either passed in or taken from the view's own DataContext when the view is
 * first created. As an IPersistableSetupList it receives change notices from that view model and
 * forwards them to its parent with itself as the child, raising IsDirty or IsInvalid so bindings
 * refresh.
 */
using System;
using System.Collections.Generic;
using ELBELIA.Alta.Setup;
using ELBELIA.Alta.Views;
using GalaSoft.MvvmLight;
using JS.Common.Logging;
using System.Linq.Expressions;

namespace ELBELIA.Alta.ViewModels.Setup
{
    public class SettingListItem<T> : PersistableSetupItem, IPersistableSetupList where T : IView
    {
        private readonly string _displayName;
        private IPersistableViewModel _viewModel;

        public SettingListItem(string displayName, IPersistableSetupList parent, JS.Common.Logging.ILogger logger, IViewFactory factory, IPersistableViewModel viewModel = null)
            : base(parent, factory, logger)
        {
            _displayName = displayName;
            _viewModel = viewModel;
        }

        /// <summary>
        /// With no view model yet, the item reports clean; IsInvalid behaves the same way.
        /// </summary>
        public override bool IsDirty
        {
            get
            {
                if (_viewModel == null)
                    return false;
                return _viewModel.IsDirty;
            }
        }

        public override bool IsInvalid
        {
            get
            {
                if (_viewModel == null)
                    return false;
                return _viewModel.IsInvalid;
            }
        }

        public override void Save()
        {
            if (_viewModel != null)
                _viewModel.Save();
        }

        public override void Undo()
        {
            if (_viewModel != null)
                _viewModel.Undo();
        }

        public override bool HasChildren
        {
            get { return false; }
        }

        public override string DisplayName
        {
            get
            {
                return _displayName;
            }
        }

        protected override IList<ISettingPanelItem> GetChildren()
        {
            return null;
        }

        protected override object OnCreateView()
        {
            // A DataContext already set on the view wins over the constructor's view model. If
            // that DataContext is not an IPersistableViewModel, _viewModel becomes null and later
            // calls take the null-guarded branches.
            var view = ViewFactory.GetView<T>();
            if (view.DataContext != null)
                _viewModel = view.DataContext as IPersistableViewModel;
            else if (_viewModel != null)
                view.DataContext = _viewModel;
            else
                Logger.InfoFormatted("No View model found for {0}", new object[] { view });
            // OnCreate hands the view model this item so it can report dirty or invalid state back
            // through AddDirtyChild and AddInvalidChild.
            if (_viewModel != null)
                _viewModel.OnCreate(this);
            return view;
        }

        public void AddDirtyChild(IPersistableSetupItem child)
        {
            ValidateChild(child);
            Parent.AddDirtyChild(this);
            RaisePropertyChanged(() => IsDirty);
        }

        private void ValidateChild(IPersistableSetupItem child)
        {
            // Accepts a child whose Parent is this item, or the wrapped view model itself;
            // anything else throws InvalidOperationException.
            if (child == null || child.Parent != this)
                if (child != _viewModel)
                    throw new InvalidOperationException();
        }

        public void AddInvalidChild(IPersistableSetupItem child)
        {
            ValidateChild(child);
            Parent.AddInvalidChild(this);
            RaisePropertyChanged(() => IsInvalid);
        }

        public void RemoveDirtyChild(IPersistableSetupItem child)
        {
            // Removals are forwarded to the parent without checking the child.
            Parent.RemoveDirtyChild(this);
            RaisePropertyChanged(() => IsDirty);
        }

        public void RemoveInvalidChild(IPersistableSetupItem child)
        {
            Parent.RemoveInvalidChild(this);
            RaisePropertyChanged(() => IsInvalid);
        }
    }
}
