/*
 * Drives the installer's screen sequence by sending MainScreenMessage objects through the MVVM
 * Light default messenger, each naming the section to show. Start picks the first screen from the
 * bootstrapper's resume type and launch action. GoToNextSection then advances along Eula,
 * InstallDirectory, Confirm, Progress and finally Launch or Exit. ConfigureButton sets up a
 * section's buttons and whether it allows going back. Errors and exit notices share one path:
 * ShowError and ShowExit both send the Exit section carrying an ExitViewModel with the message.
 */
using System;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using ELBELIA.Alta.Views;
using ELBELIA.PluginManager.Messaging;
using ELBELIA.PluginManager.ViewModels;
using InstallerUI.Properties;
using InstallerUI.ViewModels;
using SELVEREN.Installation;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace InstallerUI.Messaging
{
    public static class InstallationNavigator
    {
        /// <summary>
        /// Keys on the view model's Section string and adds to its Buttons rather than replacing
        /// them. Eula and InstallDirectory get a visible Next button bound to GoNextCommand and
        /// allow going back. Confirm adds no button but allows back, and any other section is left
        /// untouched. A null view model throws at the switch.
        /// </summary>
        public static void ConfigureButton(InstallViewModelBase viewModel)
        {
            // ReSharper disable once PossibleNullReferenceException
            switch (viewModel.Section)
            {
                case "Eula":
                case "InstallDirectory":
                    viewModel.Buttons.Add(new MainScreenButton
                    {
                        Command = viewModel.GoNextCommand, 
                        Icon = ButtonIcons.Next,
                        IsVisible = true
                    });

                    viewModel.AllowsBack = true;
                    break;
                // The Exit button reuses GoNextCommand, and back is disabled; GoToNextSection
                // treats Exit as terminal and shuts the application down.
                case "Exit":
                    viewModel.Buttons.Add(new MainScreenButton
                    {
                        Command = viewModel.GoNextCommand,
                        Icon = ButtonIcons.Exit,
                        IsVisible = true
                    });
                    viewModel.AllowsBack = false;
                    break;
                case "Confirm":
                    viewModel.AllowsBack = true;
                    break;
            }
        }

        /// <summary>
        /// Maps the section being left to the next one. Names are matched exactly and
        /// case-sensitively, so an unknown section sends nothing. Example: leaving InstallDirectory
        /// sends Confirm, and leaving Confirm sends Progress.
        /// </summary>
        public static void GoToNextSection(string currentSection)
        {
            switch (currentSection)
            {
                case "Eula":
                    Messenger.Default.Send(new MainScreenMessage("InstallDirectory"));
                    break;
                case "InstallDirectory":
                    Messenger.Default.Send(new MainScreenMessage("Confirm"));
                    break;
                case "Confirm":
                    Messenger.Default.Send(new MainScreenMessage("Progress"));
                    break;
                case "Progress":
                    // After Progress the route depends on the installer's Action, which
                    // InstallConfirmationViewModel.ApplyLaunchAction sets. An uninstall ends on
                    // the exit screen with the success message. Install, modify and repair go to
                    // Launch, and any other action is shown as an error.
                    switch (MelbevoInstaller.Installer.Action)
                    {
                        case LaunchAction.Uninstall:
                            ShowExit(Resources.UninstallSuccessfulExitMessage);
                            break;
                        case LaunchAction.Install:
                        case LaunchAction.Modify:
                        case LaunchAction.Repair:
                            Messenger.Default.Send(new MainScreenMessage("Launch"));
                            break;
                        default:
                            ShowError(Resources.LaunchActionNotSupportedErrorMessage);
                            break;
                    }

                    break;
                case "Exit":
                case "Launch":
                    // Exit and Launch are the last sections; instead of moving on,
                    // Application.Current.Shutdown ends the WPF application.
                    Application.Current.Shutdown();
                    break;
            }
        }

        /// <summary>
        /// Errors reuse the exit screen with the message as its text; there is no separate error
        /// section.
        /// </summary>
        public static void ShowError(string errorMessage)
        {
            ShowExit(errorMessage);
        }

        public static void Start()
        {
            MelbevoInstaller.Logger.Info("Starting UI sequence for bundle:");
            MelbevoInstaller.Logger.Info(MelbevoInstaller.Installer.Bundle);
            MelbevoInstaller.Logger.Info("Determining which screen to show user.");
            // A bundle resuming after a reboot or suspend restarts at Eula, and the early return
            // skips the launch-action switch entirely.
            if (MelbevoInstaller.Installer.Bootstrapper.Command.Resume == ResumeType.Reboot || MelbevoInstaller.Installer.Bootstrapper.Command.Resume == ResumeType.Suspend)
            {
                MelbevoInstaller.Logger.Info("Resuming from a reboot. Resuming installation.");
                Messenger.Default.Send(new MainScreenMessage("Eula"));
                return;
            }

            // Start the correct sequence based on what is being requested.
            switch (MelbevoInstaller.Installer.Bootstrapper.Command.Action)
            {
                // Uninstall skips Eula and confirmation and goes straight to Progress.
                case LaunchAction.Uninstall:
                    MelbevoInstaller.Logger.Info("Launch action was uninstall. Showing uninstall progress and beginning uninstallation.");
                    Messenger.Default.Send(new MainScreenMessage("Progress"));
                    break;
                case LaunchAction.Install:
                    // An already installed bundle is split by its related operation. A downgrade
                    // is blocked with an exit message, while a major upgrade and any other
                    // operation both go to Confirm, where InstallConfirmationViewModel offers
                    // different choices for each. A bundle that is not installed starts at Eula.
                    if (MelbevoInstaller.Installer.Bundle.Installed)
                    {
                        if (MelbevoInstaller.Installer.Bundle.Operation == RelatedOperation.Downgrade)
                        {
                            MelbevoInstaller.Logger.Info("Launch action was install but the bundle is downgrading. Showing exit message.");
                            ShowError(Resources.DowngradeBlockExitMessage);
                        }
                        else if (MelbevoInstaller.Installer.Bundle.Operation == RelatedOperation.MajorUpgrade)
                        {
                            MelbevoInstaller.Logger.Info("Launch action was install but the bundle is upgrading. Showing upgrade confirmation.");
                            Messenger.Default.Send(new MainScreenMessage("Confirm"));
                        }
                        else
                        {
                            MelbevoInstaller.Logger.Info("Launch action was install but the bundle is installed and the same version. Showing selection screen.");
                            Messenger.Default.Send(new MainScreenMessage("Confirm"));
                        }
                    }
                    else
                    {
                        MelbevoInstaller.Logger.Info("Launch action was install and there is not an already installed version. Showing EULA.");
                        Messenger.Default.Send(new MainScreenMessage("Eula"));
                    }
                    break;
                case LaunchAction.Modify:
                    MelbevoInstaller.Logger.Info("Launch action was modify. Showing installation directory.");
                    Messenger.Default.Send(new MainScreenMessage("Confirm"));
                    break;
                case LaunchAction.Repair:
                    MelbevoInstaller.Logger.Info("Launch action was repair. Showing repair confirmation.");
                    Messenger.Default.Send(new MainScreenMessage("Confirm"));
                    break;
                default:
                    MelbevoInstaller.Logger.Info("Unknown launch action. Showing error.");
                    ShowError(Resources.LaunchActionNotSupportedErrorMessage);
                    break;
            }
        }

        /// <summary>
        /// Builds a fresh ExitViewModel per call carrying the text and sends it together with the
        /// Exit section name.
        /// </summary>
        private static void ShowExit(string exitMessage)
        {
            var exit = new ExitViewModel { ExitMessage = exitMessage };
            Messenger.Default.Send(new MainScreenMessage("Exit", exit));
        }
    }
}
