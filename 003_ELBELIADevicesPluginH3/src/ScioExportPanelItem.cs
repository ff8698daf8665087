/*
 * Defines a settings panel leaf titled "SCiO" that is always visible and has no children. Its view
 * is a description view whose button is bound to ExportCommand. Pressing the button runs the SCiO
 * scan export on the thread pool, then either toasts the export folder or logs the failure and
 * shows an error notification.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.ViewModels.Setup;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.Setup;
using ELBELIA.Devices.VCG;
using JS.Common.Logging;
using Mvvm.Overlay.Notification;

namespace ELBELIA.Devices.Plugin.H3
{
    public class ScioExportPanelItem : SettingPanelItem
    {
        public ScioExportPanelItem(H3GrainGage h3, IViewFactory viewFactory, ILogger logger)
            : base(viewFactory, logger)
        {
            H3 = h3;
        }

        public H3GrainGage H3 { get; }

        public override bool IsVisible
        {
            get { return true; }
        }

        public override string DisplayName
        {
            get { return "SCiO"; }
        }

        public override bool HasChildren
        {
            get { return false; }
        }

        protected override IList<Alta.Setup.ISettingPanelItem> GetChildren()
        {
            // Returns null instead of an empty list; HasChildren is false, so callers are told not
            // to expect children.
            return null;
        }

        protected override object OnCreateView()
        {
            var view = ViewFactory.GetView<SettingDescriptionView>();
            // If the factory returns some other view type, only DataContext is set and no export
            // button is added.
            if (view is SettingDescriptionView v)
            {
                v.Description = Resource.ScioExportPanelItem_OnCreateView_Export_SCiO_scans_to_a_zip_file_for_upload_to_Consumer_Physics_or_AllaLix_;
                v.Title = Resource.ExportScans;
                v.Content = new Button
                {
                    Command = ExportCommand,
                    Content = Resource.Export
                };
            }
            view.DataContext = this;
            return view;
        }

        #region ExportScans Command

        private ICommand _exportCommand;

        public ICommand ExportCommand
        {
            // Created on first access and then reused, so every binding sees the same command
            // instance.
            get { return _exportCommand ?? (_exportCommand = new RelayCommand(ExportScans)); }
        }

        /// <summary>
        /// Because this is async void, exceptions could not reach a caller; the catch inside the
        /// lambda therefore handles every export failure. Task.Run keeps the export off the calling
        /// thread.
        /// </summary>
        private async void ExportScans()
        {
            await Task.Run(async () =>
            {
                try
                {
                    var exportDir = await H3.ScioModule.ExportScans();
                    // exportDir fills the format placeholder in the resource string.
                    var message = string.Format(Resource.ScioExportPanelItem_ExportScans_SCiO_scans_exported_to__0__, exportDir);
                    ToastNotification.SendSuccess(message, Resource.ScioExportPanelItem_ExportScans_Export_Complete);
                }
                catch (Exception ex)
                {
                    Logger.Error("Failed to export scans.", ex);
                    UserNotification.SendError(Properties.Resource.Failed_to_export_SCiO_scan_data, Properties.Resource.Failed_to_export_SCiO_scan_data);
                }
            });
        }

        #endregion ExportScans Command
    }
}
