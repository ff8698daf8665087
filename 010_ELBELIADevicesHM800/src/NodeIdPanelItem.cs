/*
 * Finds HM800 modules on a CAN bus and lets the user change their node IDs. The first time the
 * item is selected, DetectModules runs on a worker task. It opens a CanCommunication, collects
 * every command reply, sends a firmware build number query and a serial number query, then builds
 * one NodeIdModuleViewModel per connected module and publishes the sorted list through Modules.
 * SaveChanges stops if a changed module reports a quantity above one; otherwise each changed
 * module updates itself over a new connection while replies go to every module, and detection then
 * runs again. Both operations show a progress overlay until their task ends, and they log and
 * report failures to the user.
 */
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Setup;
using ELBELIA.Alta.ViewModels.Setup;
using ELBELIA.Alta.Views;
using ELBELIA.Devices;
using ELBELIA.Devices.HM800.CAN.IO;
using ELBELIA.Plugins;
using ELBELIA.Plugins.Hosting;
using JS.Common.Logging;
using Mvvm.Overlay;
using Mvvm.Overlay.Notification;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Resource = ELBELIA.Devices.Properties.Resource;
using AltaResource = ELBELIA.Alta.Properties.Resource;

namespace ELBELIA.Devices.HM800
{
    public class NodeIdPanelItem : SettingPanelItem
    {
        private readonly IPluginHost _pluginHost;
        private readonly IDeviceLogger _deviceLogger;
        /// <summary>
        /// Stays null until a detection finds at least one module; a detection that finds none
        /// leaves the previous value in place.
        /// </summary>
        private IList<NodeIdModuleViewModel> _modules;
        private ICommand _refreshModulesCommand;
        private ICommand _saveChangesCommand;
        private ICommand _helpCommand;

        public NodeIdPanelItem(IPluginHost pluginHost, IViewFactory viewFactory, ILogger logger, IDeviceLogger deviceLogger)
            : base(viewFactory, logger)
        {
            _pluginHost = pluginHost;
            _deviceLogger = deviceLogger;
        }

        /// <summary>
        /// Detection starts only while Modules is null, so reselecting the item keeps the current
        /// list and its unsaved edits; RefreshModulesCommand detects again on demand.
        /// </summary>
        protected override void OnItemSelected()
        {
            base.OnItemSelected();
            if (Modules == null)
            {
                DetectModules();
            }
        }

        /// <summary>
        /// Callers do not wait on this async void method; exceptions are caught inside the task, so
        /// the overlay is hidden whether detection succeeds or fails.
        /// </summary>
        private async void DetectModules()
        {
            ProgressOverlayMessage msg = ProgressOverlayMessage.Show(Resource.DetectingModules, true);
            await Task.Run(() =>
            {
                try
                {
                    using (CanCommunication c = new CanCommunication(_deviceLogger))
                    {
                        List<HM800CommandReplyEventArgs> replies = new List<HM800CommandReplyEventArgs>();
                        // The list is locked here because the connection raises replies while the
                        // worker thread later reads the same list; null event arguments are
                        // skipped.
                        EventHandler<HM800CommandReplyEventArgs> eventHandler = (sender, args) =>
                        {
                            lock (replies)
                            {
                                if (args != null)
                                {
                                    replies.Add(args);
                                }
                            }
                        };
                        c.CommandReplyReceived += eventHandler;
                        c.Enable();
                        // These fixed pauses give the connection time to enable and the modules
                        // time to answer, and only replies that arrive before the lists are read
                        // below are used.
                        System.Threading.Thread.Sleep(200);

                        // Sequence number 1 marks this query, and the per-module quantity count
                        // below relies on it.
                        CanData onCanData = new CanData(CanKernelCommandIds.GetFirmwareBuildNumber, (byte) 1, CanData.HM800HostAddress, (byte) 255, null);
                        c.SendFrame(CanFrame.CreateDataFrames(onCanData).First());
                        System.Threading.Thread.Sleep(200);

                        CanData onGetModulePresent = new CanData(CanKernelCommandIds.GetSerialNumber, (byte) 2, CanData.HM800HostAddress, (byte) 255, new byte[] {255});
                        c.SendFrame(CanFrame.CreateDataFrames(onGetModulePresent).First());
                        System.Threading.Thread.Sleep(400);

                        // With no modules, a warning is shown and Modules is not changed.
                        if (c.ConnectedModules == null || c.ConnectedModules.Count() == 0)
                        {
                            UserNotification.SendWarning(Resource.NoModulesDetectedMessage, Resource.NoModulesDetected);
                        }
                        else
                        {
                            List<NodeIdModuleViewModel> modules = c.ConnectedModules.Select(module =>
                                {
                                    int quantity;
                                    HM800CommandReplyEventArgs versionReply;
                                    HM800CommandReplyEventArgs serialNumberReply;
                                    // Thread safe access to replies collection
                                    lock (replies)
                                    {
                                        // If two modules share an address, each answers the
                                        // firmware query once, so quantity is 2. The device ID
                                        // then shows Multiple instead of a serial number, because
                                        // the first serial reply would describe only one of them.
                                        quantity = replies.Count(reply => reply != null && reply.Address == module && reply.CanData.SequenceNumber == 1 && reply.CommandId == CanKernelCommandIds.GetFirmwareBuildNumber);
                                        versionReply = replies.FirstOrDefault(reply => reply != null && reply.Address == module && reply.CommandId == CanKernelCommandIds.GetFirmwareBuildNumber);
                                        serialNumberReply = replies.FirstOrDefault(reply => reply != null && reply.Address == module && reply.CommandId == CanKernelCommandIds.GetSerialNumber);
                                    }
                                    Version version = null;
                                    if (versionReply != null)
                                    {
                                        byte[] data = versionReply.GetData();
                                        // The major version comes from byte 1 and the minor from
                                        // byte 2; a reply shorter than three bytes throws, and the
                                        // outer catch aborts the whole detection.
                                        version = new Version(data[1], data[2]);
                                    }
                                    string deviceId = null;
                                    if (quantity > 1)
                                    {
                                        deviceId = Resource.Multiple;
                                    }
                                    else
                                    {
                                        if (serialNumberReply != null)
                                        {
                                            // Bytes equal to 255 are dropped before ASCII
                                            // decoding, then NULs and whitespace are trimmed; for
                                            // example the bytes 'A','B',0,255 give "AB".
                                            byte[] data = serialNumberReply.GetData().Where(b => b != 255).ToArray();
                                            deviceId = Encoding.ASCII.GetString(data, 0, data.Length).Trim('\u0000').Trim();
                                        }
                                    }
                                    return new NodeIdModuleViewModel(module, quantity, version, deviceId);
                                }).ToList();
                            // The sort uses DisplayName under the current culture, so the order
                            // can differ between locales.
                            modules.Sort((a, b) => string.Compare(a.DisplayName, b.DisplayName, StringComparison.CurrentCulture));
                            Modules = modules;
                        }
                        c.CommandReplyReceived -= eventHandler;
                    }
                }
                catch (Exception error)
                {
                    Logger.WarnFormatted("Module detection failed: {0}", error);
                    UserNotification.SendError(error.Message, Resource.ModuleDetectionFailed);
                }
            });
            msg.RequestHide(OverlayMessageResult.OK);
        }

        public override string DisplayName
        {
            get { return Resource.NodeIdChanger; }
        }

        public override bool HasChildren
        {
            get { return false; }
        }

        public override bool IsVisible
        {
            // The panel is hidden while a plot collector plugin is active.
            get { return _pluginHost.PlotCollectorPlugins.ActivePlotCollectorPlugin == null; }
        }

        public IList<NodeIdModuleViewModel> Modules
        {
            get { return _modules; }
            set { Set(ref _modules, value); }
        }

        public ICommand RefreshModulesCommand
        {
            // Each command is created on first access and then cached for later calls.
            get { return _refreshModulesCommand ?? (_refreshModulesCommand = new RelayCommand(() => DetectModules()));}
        }

        public ICommand SaveChangesCommand
        {
            get { return _saveChangesCommand ?? (_saveChangesCommand = new RelayCommand(() => SaveChanges(), () => CanSaveChanges()));}
        }

        public ICommand HelpCommand
        {
            get { return _helpCommand ?? (_helpCommand = new RelayCommand(() => ShowHelp())); }
        }

        private void ShowHelp()
        {
            FormDictionary form = new FormDictionary();
            form.Add(new LabelFormItem(AltaResource.Typical_configurations_) { IsBold = true});
            form.Add(new LabelFormItem(AltaResource.Actuator1Eq40));
            form.Add(new LabelFormItem(AltaResource.Actuator2Eq41));
            form.Add(new LabelFormItem(AltaResource.RightActuator1Eq48));
            form.Add(new LabelFormItem(AltaResource.RightActuator2Eq49));

            new FormOverlayMessage(new FormOverlayData(form) { Title = AltaResource.NodeIdPanelItem_ShowHelp_Node_ID_Help }).Send();

        }

        /// <summary>
        /// Returns false before any detection completes, so saving is disabled until modules are
        /// listed and at least one has been edited.
        /// </summary>
        private bool CanSaveChanges()
        {
            if (Modules == null)
            {
                return false;
            }
            return Modules.Any(module => module.HasChanges);
        }


        private async void  SaveChanges()
        {
            foreach (NodeIdModuleViewModel module in Modules)
            {
                // This check runs before any write, so one ambiguous changed module cancels the
                // whole save and no module is updated.
                if (module.HasChanges && module.Quantity > 1)
                {
                    UserNotification.SendError(Resource.MultipleNodeIdModulesWarning, string.Format(Resource.MultipleModulesFormat, module.DisplayName));
                    return;
                }
            }
            ProgressOverlayMessage msg = ProgressOverlayMessage.Show(Resource.UpdatingNodeIds, true);
            await Task.Run(() =>
            {
                try
                {
                    using (CanCommunication c = new CanCommunication(_deviceLogger))
                    {
                        // Every reply is passed to every module, and ProcessReply decides what
                        // each module does with it.
                        EventHandler<HM800CommandReplyEventArgs> eventHandler = (sender, args) =>
                        {
                            foreach (NodeIdModuleViewModel module in Modules)
                            {
                                module.ProcessReply(args);
                            }
                        };
                        c.CommandReplyReceived += eventHandler;
                        c.Enable();

                        foreach (NodeIdModuleViewModel module in Modules)
                        {
                            if (module.HasChanges)
                            {
                                // Updates run one after another on the worker thread and share the
                                // same connection.
                                module.Update(c);
                            }
                        }
                        c.CommandReplyReceived -= eventHandler;
                    }
                }
                catch (Exception error)
                {
                    Logger.WarnFormatted("Module node id update failed: {0}", error);
                    UserNotification.SendError(error.Message, Resource.NodeIdUpdateFailed);
                }
            });
            msg.RequestHide(OverlayMessageResult.OK);
            // Detection runs again even after a failed update. When it finds modules, it replaces
            // the view models, which drops any edits that were not saved.
            DetectModules();
        }

        protected override IList<ISettingPanelItem> GetChildren()
        {
            // Returns no children, consistent with HasChildren being false.
            return null;
        }

        protected override object OnCreateView()
        {
            // An existing DataContext on the view is kept; this item is assigned only when none is
            // set.
            IView view = ViewFactory.GetView<NodeIdChanger>();
            if (view.DataContext == null)
            {
                view.DataContext = this;
            }
            return view;
        }
    }
}
