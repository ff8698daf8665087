/*
 * Checks and installs firmware for an HM800 device by working through an IHM800FirmwareUpdater.
 * The constructor hooks the device's update events. ModulesWithFirmware picks the modules to
 * offer, and Install passes a firmware path plus the HM800 modules to the device's UpdateFirmware.
 * ValidateFirmwareVersionRequirement queries build info from each candidate module under a
 * timeout. It then throws when the console is in bootloader, when modules need an update or belong
 * to an incompatible major version, or when modules could not be reached. An update-required
 * condition is raised before a communication failure is checked, so it takes precedence.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ELBELIA.Devices.Firmware;
using ELBELIA.Devices.HM800.CAN.IO;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.Properties;

namespace ELBELIA.Devices.HM800
{
   /// <summary>
   ///   Installer for HM800 firmware.
   /// </summary>
   public class HM800FirmwareInstaller : HM800PlatformFirmwareInstaller
   {
      #region Fields

      /// <summary>
      /// The same device object handed to the base class, kept under its updater type so that
      /// UpdateFirmware and the update events can be reached.
      /// </summary>
      private readonly IHM800FirmwareUpdater _hm800Device;

      #endregion

      #region Constructors and Destructors

      /// <summary>
      ///   Initializes a new instance of the <see cref="HM800FirmwareInstaller" /> class.
      /// </summary>
      /// <param name="device">The device.</param>
      /// <param name="versionRequirement"></param>
      public HM800FirmwareInstaller(IHM800FirmwareUpdater device, FirmwareVersionRequirement versionRequirement) : base(device, versionRequirement)
      {
         _hm800Device = device;
         // Nothing in this class removes these handlers, so the device's events keep this
         // installer reachable for as long as the device is.
         _hm800Device.FirmwareUpdateCompleted += WhenFirmwareUpdateCompletes;
         _hm800Device.FirmwareUpdateStarting += WhenFirmwareUpdateIsStarting;
         _hm800Device.FirmwareUpdating += WhenFirmwareIsUpdating;
      }

      #endregion

      #region Properties

      /// <summary>
      ///   The prefix for HM800 firmware files.
      /// </summary>
      public override string FirmwareFilePrefix
      {
         get
         {
            return HM800FirmwareFilePrefix;
         }
      }

      /// <summary>
      ///   Gets a list of modules to firmware.
      /// </summary>
      public override IList<IDeviceModule> ModulesWithFirmware
      {
         get
         {
            var modules = new List<IDeviceModule>();
            // OfType drops any device module that is not an HM800Module, so such modules are never
            // offered for firmware.
            foreach (var module in _hm800Device.DeviceModules.OfType<HM800Module>())
            {
               if (module.ConnectionAvailable)
               {
                  modules.Add(module);
               }
               else if (module is BDSModule || module is AnalogModule || module is ActuatorModule)
               {
                  // Control reaches this branch only for a disconnected BDS, analog or actuator
                  // module. It is listed anyway, except when the device is an HM800Device and the
                  // module is its ActuatorModule2; that module is listed only through the
                  // connected branch above.
                  var hm800 = _hm800Device as HM800Device;
                  if (hm800 != null)
                  {
                     if ((HM800Module)hm800.ActuatorModule2 == module)
                     {
                        if (module.ConnectionAvailable)
                        {
                           modules.Add(module);
                        }
                     }
                     else
                     {
                        modules.Add(module);
                     }
                  }
                  else
                  {
                     // The ActuatorModule2 exception applies only to an HM800Device, so other
                     // updater implementations list every disconnected module of these three
                     // types.
                     modules.Add(module);
                  }
               }
            }
            return modules;
         }
      }

      #endregion

      #region Public Methods

      /// <summary>
      ///   Performs the needed installaion.
      /// </summary>
      /// <param name="firmwarePath">The HM800 firmware path.</param>
      /// <param name="modules"></param>
      /// <exception cref="ArgumentException">
      ///   Thrown when <paramref name="firmwarePath" /> is <see langword="null" />,
      ///   empty, or whitespace.
      /// </exception>
      /// <exception cref="FileNotFoundException">
      ///   Thrown when <paramref name="firmwarePath" /> does not exist or is not
      ///   a file.
      /// </exception>
      /// <exception cref="InvalidDataException">Thrown when the HM800 firmware file is not valid.</exception>
      public override void Install(string firmwarePath, IList<IDeviceModule> modules)
      {
         try
         {
            // Only HM800Module entries are forwarded, and other entries in modules are dropped. A
            // null modules list makes OfType throw inside the try, so it is logged and rethrown
            // like any update failure.
            _hm800Device.UpdateFirmware(firmwarePath, modules.OfType<HM800Module>().ToArray());
         }
         catch (Exception ex)
         {
            ParentDevice.Logger.Error(ex.Message, ex);
            // A bare throw keeps the original exception and stack trace, so callers see the same
            // argument, file or data exceptions that UpdateFirmware raised.
            throw;
         }
      }
      #endregion

      #region Methods
      /// <summary>
      /// Returns the modules that can take firmware. It asks the device when it implements
      /// IHM800Device, and otherwise falls back to every HM800FirmwareModule in DeviceModules.
      /// </summary>
      protected IList<HM800FirmwareModule> GetFirmwareUpdateableModules()
      {
         var hm800 = _hm800Device as IHM800Device;
         if (hm800 == null)
         {
            IList<HM800FirmwareModule> list = _hm800Device.DeviceModules.OfType<HM800FirmwareModule>().ToList();
            return list;
         }
         return hm800.GetFirmwareUpdateableModules();
      }

      /// <summary>
      ///   Validates the firmware version of the supported modules.
      /// </summary>
      /// <param name="modulesToIgnoreIfMissing"></param>
      /// <param name="timeout"></param>
      /// <exception cref="HM800FirmwareUpdateRequiredException">
      ///   Thrown when the HM800 firmware version
      ///   does not meet the required version.
      /// </exception>
      public override void ValidateFirmwareVersionRequirement(IList<IDeviceModule> modulesToIgnoreIfMissing, int timeout)
      {
         var firmwareModules = GetFirmwareUpdateableModules();
         List<HM800FirmwareModule> updateableModuleList;
         var hm800 = _hm800Device as HM800Device;
         if (hm800 != null)
         {
            var can = hm800.MessageProvider as ICanCommunication;
            // A module is dropped only when the CAN link reports a non-empty connected list, the
            // module's address is absent from it, and the module is in modulesToIgnoreIfMissing.
            // For example, with ConnectedModules {2, 5}, an ignorable module at address 7 is
            // dropped, but the same module is kept if it is not ignorable.
            updateableModuleList = can == null ? new List<HM800FirmwareModule>(firmwareModules) : firmwareModules.Where(module => can.ConnectedModules == null || can.ConnectedModules.Length == 0 || can.ConnectedModules.Contains(module.Address) || !modulesToIgnoreIfMissing.Contains(module)).ToList();
         }
         else
         {
            updateableModuleList = new List<HM800FirmwareModule>(firmwareModules);
         }
         // Each candidate is sent ResetCommand(3) and then a build-info request, all under the one
         // timeout. The returned list feeds both the boot list and the communication-failure
         // report below.
         IList<HM800FirmwareModule> firmwareVersions = BulkModuleHelper.AggregateCommand(updateableModuleList, module =>
         {
            module.ResetCommand(3);
            return module.RetrieveBuildInfo(null);
         }, timeout);
         var console = updateableModuleList.OfType<ConsoleModule>().FirstOrDefault();
         // A console in bootloader ends validation at once, before any versions are logged. Only
         // the console is named in the exception, with the required version as its target.
         if (console != null && console.InBootloader)
         {
            var list = new List<IDeviceModule> { console };
            throw new HM800FirmwareUpdateRequiredException(this, list, new FirmwareVersion(VersionRequirement.RequiredVersion.Version));
         }
         // boot holds the returned modules that are not in bootloader. They are left out of the
         // version check and are later reported as communication failures unless ignorable.
         var boot = firmwareVersions.Where(m => !m.InBootloader).ToList();
         // A module is flagged when it is in bootloader or its version fails the requirement. An
         // ignorable module is still exempt when its version equals new Version() (0.0) and it is
         // not in bootloader. For example, an ignorable module reading 0.0 is skipped, but one
         // reading 2.1 against a 3.x requirement is flagged.
         var updateableModules = updateableModuleList.Except(boot).Where(module => module.InBootloader || !VersionRequirement.IsSatisfiedBy(module.BuildVersion)).Where(module => !modulesToIgnoreIfMissing.Contains(module) || module.BuildVersion != new Version() || module.InBootloader).ToList();
         foreach (var module in updateableModuleList)
         {
            // A major version of 0 is taken as "version not read". It is logged as an error only
            // for a module that is neither ignorable nor connected.
            if (module.BuildVersion.Major == 0)
            {
               if (!modulesToIgnoreIfMissing.Contains(module) && !module.ConnectionAvailable)
               {
                  module.Logger.ErrorFormatted("Failed to detect firmware version for {0}.", module.ModuleName);
               }
            }
            else
            {
               module.Logger.InfoFormatted("{0} Firmware version: {1}", module.ModuleName, module.BuildVersion);
            }
         }
         if (updateableModules.Count > 0)
         {
            string message;

            // For example, a flagged Console with a required version of 5.x, or a flagged Analog
            // module at 5.1 with a required version of 3.x, throws here. A required major version
            // of exactly 4 never triggers this check.
            if ((updateableModules.Any(m => m.ModuleName == "Console") && VersionRequirement.RequiredVersion.Version.Major > 4) || (updateableModules.Any(m => m.ModuleName == "Analog" && m.BuildVersion.Major > 4) && VersionRequirement.RequiredVersion.Version.Major < 4))
            {
               message = string.Format(CultureInfo.CurrentCulture, "This device is incompatible with the required firmware version {0}. Ensure that you seleted the correct device.", VersionRequirement.RequiredVersion.Version);
               throw new InvalidOperationException(message);
            }

            // One flagged module gets a single-sentence message. Two or more get a header followed
            // by one "name, version, required version" line each.
            if (updateableModules.Count == 1)
            {
               message = string.Format(CultureInfo.CurrentCulture, Resource.HM800Device_ValidateFirmwareVersions_The__0__module_has_incompatible_firmware_, updateableModules[0].ModuleName);
            }
            else
            {
               var messageBuilder = new StringBuilder();
               messageBuilder.AppendLine(Resource.HM800Device_ValidateFirmwareVersions_The_following_modules_have_incompatible_firmware_);
               messageBuilder.AppendLine();
               foreach (var updateableModule in updateableModules)
               {
                  messageBuilder.AppendLine(string.Format(CultureInfo.CurrentCulture, Resource.HM800Device_ValidateFirmwareVersions__0____1____Requires__2__, updateableModule.ModuleName, updateableModule.BuildVersion, VersionRequirement.RequiredVersion.Version));
               }
               message = messageBuilder.ToString();
            }

            throw new HM800FirmwareUpdateRequiredException(this, updateableModules.Cast<IDeviceModule>().ToList(), VersionRequirement.RequiredVersion, message);
         }

         // The check runs only on boot entries outside the ignore list. The message and the
         // exception then name every module in firmwareVersions, not just those entries.
         if (boot.Except(modulesToIgnoreIfMissing).ToList().Count > 0)
         {
            string message;
            if (firmwareVersions.Count == 1)
            {
               message = string.Format(CultureInfo.CurrentCulture, Resource.HM800Device_RetrieveFirmwareVersions_Failed_to_communicate_with_the__0__module_, firmwareVersions[0].ModuleName);
            }
            else
            {
               var builder = new StringBuilder();
               builder.AppendLine(Resource.HM800Device_RetrieveFirmwareVersions_Failed_to_communicate_with_the_following_modules_);
               builder.AppendLine();
               foreach (var module in firmwareVersions)
               {
                  builder.Append(string.Format(CultureInfo.CurrentCulture, "{0}, ", module.ModuleName));
               }
               // Trim removes the trailing newline and space, then Trim(',') removes the last
               // comma, so "Console, Analog, " becomes "Console, Analog".
               message = builder.ToString().Trim().Trim(',');
            }
            throw new ModuleCommunicationFailedException(message, firmwareVersions.Cast<DeviceModule>().ToArray());
         }
      }
      #endregion
   }
}
