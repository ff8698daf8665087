/*
 * Validates the folder the user types and, once it is valid, stores it on the installer before
 * moving to the next section. The folder starts from the installer's current value, and every edit
 * raises a change notification that prompts the indexer to validate again. The indexer turns the
 * path into an error message or null. The next-step check reuses that same indexer, so moving on
 * is allowed only while validation returns null.
 */
using System;
using System.ComponentModel;
using System.IO;
using GalaSoft.MvvmLight;
using InstallerUI.Properties;

namespace InstallerUI.ViewModels
{
    public class InstallFolderViewModel : InstallViewModelBase, IDataErrorInfo
    {
        private readonly MelbevoInstaller _installer;

        private string _installFolder;

        public InstallFolderViewModel(MelbevoInstaller installer)
            : base("InstallDirectory")
        {
            if (installer == null)
            {
                throw new ArgumentNullException(nameof(installer));
            }

            _installer = installer;

            // Goes through the setter, so the starting value raises a change notification and is
            // validated just like a typed value.
            InstallFolder = _installer.InstallFolder;
        }

        public string Error
        {
            get { return null; }
        }

        public string InstallFolder
        {
            get { return _installFolder; }
            set
            {
                _installFolder = value;
                RaisePropertyChanged(() => InstallFolder);
            }
        }

        /// <summary>
        /// Bindings ask this indexer once per property; only InstallFolder is checked, and any
        /// other name gets null. A null or empty path fails first. After that, Path.GetFullPath
        /// serves only as a syntax check: a path it rejects with ArgumentException or
        /// NotSupportedException maps to the invalid-path message, and the returned full path is
        /// discarded.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (columnName == "InstallFolder")
                {
                    if (string.IsNullOrEmpty(InstallFolder))
                    {
                        return Resources.EmptyInstallFolderErrorMessage;
                    }

                    try
                    {
                        Path.GetFullPath(InstallFolder);
                    }
                    catch (ArgumentException)
                    {
                        return Resources.InvalidPathErrorMessage;
                    }
                    catch (NotSupportedException)
                    {
                        return Resources.InvalidPathErrorMessage;
                    }
                }

                return null;
            }
        }

        protected override void GoNext()
        {
            // Stored before the base navigation runs, so the sections that follow read the folder
            // the user confirmed.
            _installer.InstallFolder = InstallFolder;

            base.GoNext();
        }

        protected override bool CanGoNext()
        {
            return this["InstallFolder"] == null;
        }
    }
}
