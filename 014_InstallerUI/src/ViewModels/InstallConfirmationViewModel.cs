/*
 * Builds the list of actions offered on the Confirm screen from the bootstrapper's command action
 * and the bundle's installed state. Each entry is an ApplyActionViewModel whose callback is
 * ApplyLaunchAction, which records the chosen action on the installer and advances. The entry the
 * user picks therefore becomes the Action that GoToNextSection reads after Progress.
 */
using System.Collections.ObjectModel;
using InstallerUI.Properties;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace InstallerUI.ViewModels
{
    public class InstallConfirmationViewModel : InstallViewModelBase
    {
        private readonly MelbevoInstaller _installer;

        public InstallConfirmationViewModel(MelbevoInstaller installer) : base("Confirm")
        {
            _installer = installer;
            ApplyActions = new ObservableCollection<ApplyActionViewModel>();

            switch (_installer.Bootstrapper.Command.Action)
            {
                case LaunchAction.Uninstall:
                    {
                        ApplyActions.Add(new ApplyActionViewModel(installer, LaunchAction.Uninstall, ApplyLaunchAction));
                        break;
                    }
                case LaunchAction.Install:
                    {
                        // An installed bundle with a MajorUpgrade operation gets a single Install
                        // entry, shown with the upgrade text, while any other operation offers
                        // Repair and Uninstall. Example: rerunning an already installed bundle of
                        // the same version lists those two choices.
                        if (_installer.Bundle.Installed)
                        {
                            if (_installer.Bundle.Operation == RelatedOperation.MajorUpgrade)
                            {
                                ApplyActions.Add(new ApplyActionViewModel(installer, LaunchAction.Install, ApplyLaunchAction));
                            }
                            else
                            {
                                ApplyActions.Add(new ApplyActionViewModel(installer, LaunchAction.Repair, ApplyLaunchAction));
                                ApplyActions.Add(new ApplyActionViewModel(installer, LaunchAction.Uninstall, ApplyLaunchAction));
                            }
                        }
                        else
                        {
                            ApplyActions.Add(new ApplyActionViewModel(installer, LaunchAction.Install, ApplyLaunchAction));
                        }
                        break;
                    }
                case LaunchAction.Modify:
                    {
                        // Modify offers the same Repair and Uninstall pair as rerunning an
                        // installed bundle.
                        ApplyActions.Add(new ApplyActionViewModel(installer, LaunchAction.Repair, ApplyLaunchAction));
                        ApplyActions.Add(new ApplyActionViewModel(installer, LaunchAction.Uninstall, ApplyLaunchAction));
                        break;
                    }
                case LaunchAction.Repair:
                    {
                        ApplyActions.Add(new ApplyActionViewModel(installer, LaunchAction.Repair, ApplyLaunchAction));
                        break;
                    }
                default:
                    {
                        // Unsupported actions leave ApplyActions empty and report the problem
                        // through the base class's RaiseError.
                        RaiseError(Resources.LaunchActionNotSupportedErrorMessage);
                        break;
                    }
            }
        }

        private void ApplyLaunchAction(LaunchAction action)
        {
            // Action is stored before GoNext, so it is already in place when the flow later leaves
            // Progress.
            _installer.Action = action;
            GoNext();
        }

        protected override bool CanGoNext()
        {
            return true;
        }

        public ObservableCollection<ApplyActionViewModel> ApplyActions { get; set; }
    }
}
