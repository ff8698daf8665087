/*
 * A setup-panel item that lists a ConditionalActionAttachment's statements as
 * ConditionalActionViewModels and offers toggle, create, edit, copy and delete buttons. Selecting
 * the item rebuilds the list from Attachment.ConditionalActions. Create and edit open a
 * ConditionalActionDesignerMessage overlay. When the overlay is hidden, SaveAndUpdateStatement
 * saves its result through the attachment and then updates a row in place, replaces a renamed row,
 * or adds a new one. Delete and copy go through the attachment first and then mirror the change in
 * ConditionalActions. Each command is created on first access and cached.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta.Setup;
using ELBELIA.Alta.ViewModels.Setup;
using ELBELIA.Alta.Views;
using ELBELIA.ConditionalActionPlugin.Properties;
using ELBELIA.ConditionalActionPlugin.ViewModels;
using ELBELIA.ConditionalActionPlugin.Views;
using JS.Common.Logging;
using Mvvm.Overlay.Lightboxes;
using Mvvm.Overlay.Notification;

namespace ELBELIA.ConditionalActionPlugin
{
    public class ConditionalActionsMenuItem : SettingPanelItem
    {
        private ICommand _createNewConditionCommand;
        private ICommand _editSelectedConditionCommand;
        private ICommand _copySelectedConditionCommand;
        private ICommand _deleteConditionCommand;
        private ConditionalActionViewModel _selected;
        private ICommand _toggleActiveCommand;

        /// <summary>
        /// The base class gets its view factory and logger from the attachment's service provider.
        /// The button order here is the display order, and reading the command properties here
        /// creates the commands.
        /// </summary>
        public ConditionalActionsMenuItem(ConditionalActionAttachment attachment) : base(attachment.PluginConfiguration.ApplicationServiceProvider.GetService<IViewFactory>(), attachment.PluginConfiguration.ApplicationServiceProvider.GetService<ILogger>())
        {
            Attachment = attachment;
            Buttons = new[]
            {
                new IconButtonViewModel
                {
                    Command = ToggleActiveCommand,
                    Icon = ButtonIcons.On
                },
                new IconButtonViewModel
                {
                    Command = CreateNewConditionCommand,
                    Icon = ButtonIcons.Plus
                },
                new IconButtonViewModel
                {
                    Command = EditSelectedConditionCommand,
                    Icon = ButtonIcons.Edit
                },
                new IconButtonViewModel
                {
                    Command = CopySelectedConditionCommand,
                    Icon = ButtonIcons.Content_Pages
                },
                new IconButtonViewModel
                {
                    Command = DeleteConditionCommand,
                    Icon = ButtonIcons.Delete
                }
            };
        }

        /// <summary>
        /// Toggle, edit and delete share one can-execute rule: an item is selected.
        /// </summary>
        public ICommand ToggleActiveCommand => _toggleActiveCommand ?? (_toggleActiveCommand = new RelayCommand(ToggleActive, CanToggleActive));

        private bool CanToggleActive()
        {
            if (Selected == null)
            {
                return false;
            }

            return true;
        }

        private void ToggleActive()
        {
            // IsActive is flipped, and then the same statement is passed as both result and
            // original. SaveAndUpdateStatement therefore saves it, takes the same-name path and
            // only reassigns the row's Statement. Invalidate then refreshes the row.
            Selected.Statement.IsActive = !Selected.Statement.IsActive;
            SaveAndUpdateStatement(Selected.Statement, Selected.Statement);
            Selected.Invalidate();
        }

        public ConditionalActionAttachment Attachment { get; }

        protected override void OnItemSelected()
        {
            base.OnItemSelected();
            // Clearing first keeps rows from duplicating when the item is selected more than once.
            ConditionalActions.Clear();
            if (Attachment.ConditionalActions != null)
            {
                foreach (var conditionalAction in Attachment.ConditionalActions)
                {
                    ConditionalActions.Add(new ConditionalActionViewModel(conditionalAction));
                }
            }
        }

        public ConditionalActionViewModel Selected
        {
            get => _selected;
            set
            {
                // Set from MvvmLight returns true only when the value changed. Only then is
                // IsSelected updated on each row, true just for the new selection; setting null
                // clears every row.
                if (Set(ref _selected, value))
                {
                    foreach (var conditionalAction in ConditionalActions)
                    {
                        conditionalAction.IsSelected = conditionalAction == value;
                    }
                }
            }
        }
        public ICommand DeleteConditionCommand => _deleteConditionCommand ?? (_deleteConditionCommand = new RelayCommand(DeleteSelected, CanDeleteSelected));

        private bool CanDeleteSelected()
        {
            if (Selected == null)
            {
                return false;
            }

            return true;
        }

        private void DeleteSelected()
        {
            // The selection is cleared before removal so that row flags and command states no
            // longer refer to the row being deleted.
            var delete = Selected;
            Selected = null;
            Delete(delete);            
        }

        private void Delete(ConditionalActionViewModel delete)
        {
            // The statement is removed from the attachment first, then its row from the list.
            Attachment.Delete(delete.Statement);
            ConditionalActions.Remove(delete);
        }

        public ICommand CopySelectedConditionCommand => _copySelectedConditionCommand ??
                                                        (_copySelectedConditionCommand = new RelayCommand(CopySelected, CanCopySelected));

        private bool CanCopySelected()
        {
            // The copy needs a selection, the same as delete.
            if (!CanDeleteSelected())
            {
                return false;
            }

            if (Selected.Name.Length > 180)
            {
                // don't allow copying if the name is too long, because we can't add the copy text to it
                return false;
            }

            return true;
        }

        private void CopySelected()
        {
            try
            {
                // Attachment.Copy may return null, in which case nothing is added. Otherwise the
                // copy is added and becomes the selection.
                var copiedStatement = Attachment.Copy(Selected.Statement);
                if (copiedStatement != null)
                {
                    var conditionalActionViewModel = new ConditionalActionViewModel(copiedStatement);
                    ConditionalActions.Add(conditionalActionViewModel);
                    Selected = conditionalActionViewModel;
                }
            }
            catch (PathTooLongException pathException)
            {
                // most likely will happen in a condition script secnario because it will named start with script name which we have some control over its length
                Logger.Error(pathException.Message, pathException);
                // Selected is still the original here, so the message names the statement that
                // failed to copy.
                ToastNotification.SendError(string.Format(Resources.Failed_to_copy__0_, Selected.Name), Resources.Failed_to_Copy);
            }
        }

        /// <summary>
        /// Edit reuses CanDeleteSelected, so it is enabled exactly when something is selected.
        /// </summary>
        public ICommand EditSelectedConditionCommand =>
            _editSelectedConditionCommand ?? (_editSelectedConditionCommand = new RelayCommand(EditSelected, CanDeleteSelected));

        private void EditSelected()
        {
            var dialog = new ConditionalActionDesignerMessage
            {
                Attachment = Attachment,
                StatementToEdit = Selected.Statement
            };

            // When the overlay is hidden, its result goes to SaveAndUpdateStatement together with
            // the statement being edited.
            dialog.WhenHidden(overlayMessage => OnNewLightboxHidden(dialog));

            dialog.Show();
        }

        public ICommand CreateNewConditionCommand => _createNewConditionCommand ?? (_createNewConditionCommand = new RelayCommand(CreateNew));

        private void CreateNew()
        {
            // StatementToEdit stays null here, so any result is always added as a new row.
            var dialog = new ConditionalActionDesignerMessage
            {
                Attachment = Attachment
            };
            dialog.WhenHidden(overlayMessage => OnNewLightboxHidden(dialog));
            dialog.Show();
        }

        private void OnNewLightboxHidden(ConditionalActionDesignerMessage message)
        {
            var result = message.ResultStatement;
            var statementToEdit = message.StatementToEdit;
            SaveAndUpdateStatement(result, statementToEdit);
        }

        /// <summary>
        /// A null result changes nothing. Otherwise the result is always saved first. Same name as
        /// the edited statement: the matching row gets the new Statement, and nothing is added or
        /// selected. Different name: the old statement is deleted from the attachment and the list,
        /// and then the new one is added. For example, "A" renamed to "B" saves B, deletes A, and
        /// adds and selects a row for B. A new statement is added and selected.
        /// </summary>
        private void SaveAndUpdateStatement(ConditionalActionStatement resultStatement, ConditionalActionStatement statementToEdit)
        {
            if (resultStatement != null)
            {
                // save it and it should be picked up by the file watcher
                Attachment.Save(resultStatement, false);

                if (statementToEdit != null)
                {
                    // we may have edited it
                    if (statementToEdit.Name == resultStatement.Name)
                    {
                        // If no row matches, the method returns without adding a row.
                        foreach (var condition in ConditionalActions)
                        {
                            if (condition.Statement.Equals(statementToEdit))
                            {
                                condition.Statement = resultStatement;
                                return;
                            }
                        }
                        return;
                    }

                    // if we named it something different.. we have to remove the old one.
                    foreach (var condition in ConditionalActions)
                    {
                        if (condition.Statement.Equals(statementToEdit))
                        {
                            Delete(condition);
                            break;
                        }
                    }
                }

                var conditionalAction = new ConditionalActionViewModel(resultStatement);
                ConditionalActions.Add(conditionalAction);
                Selected = conditionalAction;
                // Raised so the view re-reads whether the list has any entries.
                RaisePropertyChanged(() => HasConditionalActions);
            }
        }

        public override string DisplayName => Resources.Conditional_Actions;
        public override bool HasChildren => false;
        public ObservableCollection<ConditionalActionViewModel> ConditionalActions { get; } = new ObservableCollection<ConditionalActionViewModel>();

        /// <summary>
        /// True when the list holds at least one row.
        /// </summary>
        public bool HasConditionalActions
        {
            get
            {
                if (ConditionalActions.Count > 0)
                {
                    return true;
                }

                return false;
            }
        }

        protected override IList<ISettingPanelItem> GetChildren()
        {
            // Null children, matching HasChildren being false.
            return null;
        }

        protected override object OnCreateView()
        {
            // The view comes from the factory and is bound to this item, so it uses the commands
            // and the list above.
            var view = ViewFactory.GetView<ConditionalActionsView>();
            view.DataContext = this;
            return view;
        }
    }
}
