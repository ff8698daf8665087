/*
 * Drives plugin license activation for a view, either by entering an unlock code locally or by
 * looking it up online. Messenger registrations in the constructor receive a plugin package or a
 * ready license provider. A package builds a file-backed provider keyed by the plugin token, and
 * either path installs the plugin right away when no license is stored. Local activation collects
 * a serial and two 4-character unlock codes in a form overlay, then ActivateLocally passes them to
 * the plugin provider. Online activation loads and caches the stored Melbevo license, asks for
 * serial numbers, fetches an unlock code from the cloud and sends it through the same local
 * activation; some server statuses instead collect registration details, kept in a temp JSON file,
 * and activate with the Melbevo registration and serial. OnActivationResult is the shared end
 * point for both paths, closing the main window or opening the install screen on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using ELBELIA.Alta;
using ELBELIA.Plugins;
using ELBELIA.PluginManager.Messaging;
using JS.Common;
using JS.Common.Licensing;
using JS.Common.Web;
using Mvvm.Overlay;
using Mvvm.Overlay.Notification;
using Newtonsoft.Json;
using Path = System.IO.Path;

// ReSharper disable ExplicitCallerInfoArgument

namespace ELBELIA.PluginManager.ViewModels
{

    /// <summary>
    /// The provider, package, registration number, serial and unlock codes are filled in by message
    /// handlers and forms and read later by the activation methods, so activation expects a package
    /// or provider to have arrived first.
    /// </summary>
    public class PluginLicenseViewModel : ViewModelBase
    {
        #region private fields

        /// <summary>
        /// Injected once and never replaced; used to read the stored Melbevo license and to request
        /// plugin unlock codes from the cloud.
        /// </summary>
        private readonly LicenseProvider<AltaLicense> _melbevoLicenseProvider;
        private ICommand _activateOnlineCommand;
        private LicenseProvider<PluginLicense> _licenseProvider;
        /// <summary>
        /// Loaded lazily by the first online activation and kept for later calls; ActivateLicense
        /// reads its registration and serial numbers, so the registration path depends on it being
        /// set.
        /// </summary>
        private AltaLicense _melbevoLicense;
        private ICommand _okCommand;
        /// <summary>
        /// Set only by a package message that has a manifest; it supplies the plugin token for
        /// cloud lookups and the package for the install screen.
        /// </summary>
        private MelbevoPluginPackage _package;
        private string _pluginName;
        /// <summary>
        /// Copied from the stored license provision whenever a provider is assigned; the four
        /// display groups expect it to hold 16 characters.
        /// </summary>
        private string _registrationNumber;
        private string _serialNumber;
        private ICommand _startLocalCmd;
        private ICommand _startOnlineCmd;
        /// <summary>
        /// The two unlock-code halves are each 4 characters; ActivateLocally upper-cases and joins
        /// them into one code.
        /// </summary>
        private string _unlockCode;
        private string _unlockCode2;

        #endregion

        #region ctor

        public PluginLicenseViewModel(
            LicenseProvider<AltaLicense> melbevoLicenseProvider)
        {
            // Registered before any message can arrive; a received provider or package replaces
            // the current one, and the package handler builds a new provider itself.
            Messenger.Default.Register<LicenseProvider<PluginLicense>>(this, WhenPluginLicenseProviderReceived);
            Messenger.Default.Register<MelbevoPluginPackage>(this, WhenMelbevoPluginPackageReceived);

            _melbevoLicenseProvider = melbevoLicenseProvider;
        }

        public LicenseProvider<PluginLicense> PluginLicenseProvider
        {
            get => _licenseProvider;
            set
            {
                // Assigning null clears the provider but keeps the registration number read from
                // the previous provider.
                _licenseProvider = value;
                if (_licenseProvider == null)
                    return;

                // The registration number changes only when a stored provision exists; otherwise
                // the old value stays and an error is logged.
                var stored = _licenseProvider.GetStoredLicenseProvision();
                if (stored != null)
                    _registrationNumber = stored.RegistrationNumber;
                else
                    Core.Logger.Error("Failed to retreive license provision");
            }
        }

        /// <summary>
        /// Each command is created on first access and cached in its field, so every binding gets
        /// the same instance.
        /// </summary>
        public ICommand StartLocalActivationCommand => _startLocalCmd ?? (_startLocalCmd = new RelayCommand(StartLocalActivation));

        public ICommand StartOnlineActivationCommand => _startOnlineCmd ?? (_startOnlineCmd = new RelayCommand(StartOnlineActivation));

        /// <summary>
        /// CanActivateLocally enables or disables the bound control, based on the lengths of the
        /// serial and unlock codes.
        /// </summary>
        public ICommand ActivateLocalCommand => _okCommand ?? (_okCommand = new RelayCommand(ActivateLocally, CanActivateLocally));

        public ICommand ActivateOnlineCommand => _activateOnlineCommand ?? (_activateOnlineCommand = new RelayCommand(ActivateOnline, CanActivateOnline));

        public string SerialNumber
        {
            get => _serialNumber;
            set
            {
                _serialNumber = value;
                RaisePropertyChanged(nameof(SerialNumber));
            }
        }

        /// <summary>
        /// The four getters split the registration number into 4-character groups at offsets 0, 4,
        /// 8 and 12; "ABCD1234EFGH5678" gives "ABCD", "1234", "EFGH" and "5678". A null or empty
        /// number yields empty strings, and a non-empty number must have at least 16 characters.
        /// </summary>
        public string RegistrationNumber1 =>
            !string.IsNullOrEmpty(_registrationNumber)
            ? _registrationNumber.Substring(0, 4)
            : string.Empty;

        public string RegistrationNumber2 =>
            !string.IsNullOrEmpty(_registrationNumber)
            ? _registrationNumber.Substring(4, 4)
            : string.Empty;

        public string RegistrationNumber3 =>
            !string.IsNullOrEmpty(_registrationNumber)
                ? _registrationNumber.Substring(8, 4)
                : string.Empty;

        public string RegistrationNumber4 =>
            !string.IsNullOrEmpty(_registrationNumber)
                ? _registrationNumber.Substring(12, 4)
                : string.Empty;

        public string UnlockCode
        {
            get => _unlockCode;
            set
            {
                _unlockCode = value; 
                RaisePropertyChanged(nameof(UnlockCode));
            }
        }

        public string UnlockCode2
        {
            get => _unlockCode2;
            set
            {
                _unlockCode2 = value; 
                RaisePropertyChanged(nameof(UnlockCode2));
            }
        }

        public string RegistrationNumber => _registrationNumber;

        public string PluginName
        {
            get => _pluginName;
            set
            {
                _pluginName = value; 
                RaisePropertyChanged(() => PluginName);
            }
        }

        #endregion

        #region private methods

        private void WhenMelbevoPluginPackageReceived(MelbevoPluginPackage pkg)
        {
            // Null packages and packages without a manifest are ignored, leaving the previous
            // package and provider in place.
            if (pkg == null)
                return;

            if (pkg.Manifest == null)
                return;

            _package = pkg;

            // The display name is used first, then the plugin name, then the plugin token if the
            // result is null or empty.
            PluginName = pkg.Manifest.DisplayName ?? pkg.Manifest.PluginName;
            if (string.IsNullOrEmpty(PluginName))
                PluginName = pkg.Manifest.PluginToken;

            // Going through the property setter also loads the registration number from the new
            // provider. The license file is the plugin token plus ".lic" in the manifests folder,
            // so token "abc" gives "abc.lic"; the registration provider is keyed by the same
            // token.
            PluginLicenseProvider = new LocalLicenseProvider<PluginLicense>(
                Path.Combine(Locations.MelbevoPluginManifests,
                             string.Format("{0}{1}", pkg.Manifest.PluginToken, ".lic")),
                             new LicenseServer(new HttpServer()),
                             new UniqueIdRegistrationProvider(
                                 productId: pkg.Manifest.PluginToken));

            /**
             * If we don't have a license, automatically install the plugin.
             * It will effectively run demo mode
             */
            if (PluginLicenseProvider.GetStoredLicenseProvision(false).LicenseState == LicenseState.NotLicensed)
            {
                InstallPlugin();
            }

        }

        private void WhenPluginLicenseProviderReceived(LicenseProvider<PluginLicense> obj)
        {
            // The setter stores the provider and reads its registration number; unlike the package
            // handler, this path keeps the earlier _package, which InstallPlugin then passes on.
            PluginLicenseProvider = obj;

            /**
             *If no license, install plugin in demo mode
             */
            if (PluginLicenseProvider.GetStoredLicenseProvision(false).LicenseState ==
                LicenseState.NotLicensed)
            {
                InstallPlugin();
            }


        }

        private void StartOnlineActivation()
        {
            // Same entry point as the online activation command; the serial-number form it opens
            // leads on to the cloud lookup.
            ActivateOnline();
        }


        private void StartLocalActivation()
        {
            // The form has a read-only group showing the four registration groups, an editable
            // serial, and a group with two required 4-character unlock-code fields. Each field's
            // lambda is its validator and returns true only for acceptable text.
            var items = new Dictionary<string, FormItem>
                            {
                                {"Instructions", new LabelFormItem(Properties.Resources.ActivationOverallInstructionMessage)},
                                {
                                "registration", new SingleLineFormItem(Properties.Resources.RegistrationNumber, 
                                    new FormDictionary
                                    {
                                       new StringFormItem("reg1", string.Empty, s =>
                                                                              {
                                                                                  // Each registration group is valid only with exactly
                                                                                  // 4 characters, so an empty registration number
                                                                                  // leaves these fields invalid.
                                                                                  if (string.IsNullOrEmpty(s))
                                                                                      return false;

                                                                                  if (s.Length != 4)
                                                                                      return false;

                                                                                  return true;
                                                                              })
                                           {MaxLength = 4, ReadOnly = true, Value = RegistrationNumber1, ShowHeader = false},
                                        new StringFormItem("reg2", string.Empty, s =>
                                        {
                                            if (string.IsNullOrEmpty(s))
                                                return false;

                                            if (s.Length != 4)
                                                return false;

                                            return true;
                                        })
                                        {MaxLength = 4, ReadOnly = true, Value = RegistrationNumber2, ShowHeader = false},
                                        new StringFormItem("reg3", string.Empty, s =>
                                        {
                                            if (string.IsNullOrEmpty(s))
                                                return false;

                                            if (s.Length != 4)
                                                return false;

                                            return true;
                                        })
                                        {MaxLength = 4, ReadOnly = true, Value = RegistrationNumber3, ShowHeader = false},
                                        new StringFormItem("reg4", string.Empty, s =>
                                        {
                                            if (string.IsNullOrEmpty(s))
                                                return false;

                                            if (s.Length != 4)
                                                return false;

                                            return true;
                                        })
                                        {MaxLength = 4, ReadOnly = true, Value = RegistrationNumber4, ShowHeader = false}
                                    })
                                        {ShowGroupHeader = true}
                                },
                                {
                                    "serial", new StringFormItem("serial", Properties.Resources.SerialNumber,
                                        s =>
                                        {
                                            if (string.IsNullOrEmpty(s))
                                                return false;

                                            // Here the serial needs at least 6 characters, while
                                            // CanActivateLocally accepts 5 to 15.
                                            if (s.Length < 6)
                                                return false;

                                            return true;
                                        })
                                },
                                {
                                "unlockCode",  new SingleLineFormItem(Properties.Resources.UnlockCode, 
                                       new Dictionary<string, FormItem>
                                       {
                                           {
                                            "unlock1", new StringFormItem("unlock1", 
                                                        Properties.Resources.UnlockCode1,
                                                        s =>
                                                        {
                                                            if (string.IsNullOrEmpty(s))
                                                                return false;

                                                            if (s.Length != 4)
                                                                return false;

                                                            return true;
                                                        })
                                                        {MaxLength = 4, IsRequired = true, ShowHeader =false}
                                           },
                                           {
                                               "unlock2", new StringFormItem("unlock2",
                                                       Properties.Resources.UnlockCode2,
                                                       s=>
                                                       {
                                                           if (string.IsNullOrEmpty(s))
                                                               return false;

                                                           if (s.Length != 4)
                                                               return false;

                                                           return true;
                                                       })
                                                       {MaxLength = 4, IsRequired = true, ShowHeader = false}
                                           }
                                       })
                                       {ShowGroupHeader = true}
                                }
                            };

            // Send returns at once; the entered values arrive later in OnUnlockCodeReceived.
            var msg = new FormOverlayMessage(new FormOverlayData(items) { Title = Properties.Resources.LocalActivation });
            msg.ResultReceived += OnUnlockCodeReceived;
            msg.Send();

        }

        private void OnUnlockCodeReceived(object sender, FormOverlayResult e)
        {
            // Any result other than Abort continues, reading values by the same keys the form was
            // built with.
            if (e.Result == OverlayMessageResult.Abort)
                return;

            // The unlock fields sit inside the "unlockCode" group, so they are read through its
            // Items rather than the top-level data.
            var unlockCodes = (SingleLineFormItem)e.Data["unlockCode"];

            var code1 = unlockCodes.Items["unlock1"].Value as string;

            var code2 = unlockCodes.Items["unlock2"].Value as string;

            UnlockCode = code1;
            UnlockCode2 = code2;

            SerialNumber = e.Data["serial"].Value as string;

            // Calls the activation method directly, so the command's CanActivateLocally guard does
            // not run; on this path the form validators enforce the 4-character codes.
            ActivateLocally();
        }

        private bool CanActivateOnline()
        {
            // The online command stays disabled until either message handler has assigned a
            // provider.
            if (PluginLicenseProvider == null)
                return false;

            return true;
        }

        private Task<AltaLicense> GetStoredMelbevoLicenseAsync()
        {
            // Runs the provider read on a thread-pool thread so the UI can keep showing the
            // progress overlay.
            return Task.Run(() => _melbevoLicenseProvider.GetStoredLicense());
        }

        private Task<LicenseResponse> GetPluginLicenseInfo(string pluginSerial, string melbevoSerial)
        {
            // Sends the plugin serial, the plugin token from the current package, the Melbevo
            // serial and a fixed string; _package must already be set.
            return Task.Run(() =>_melbevoLicenseProvider.GetPluginUnlockCodeFromCloud(
                       pluginSerial,
                       _package.Manifest.PluginToken,
                       melbevoSerial,
                       "MIRU"));
        }

        private async void ActivateOnline()
        {

            // Loaded once; later calls reuse the cached license and skip the progress overlay. A
            // null result leaves the field null, so the next call tries again.
            if (_melbevoLicense == null)
            {
                var statusMsg = ProgressOverlayMessage.Show();

                _melbevoLicense = await GetStoredMelbevoLicenseAsync();

                statusMsg.RequestHide();
            }


            // The plugin serial is always requested; both serial validators accept non-empty text
            // of at least 6 characters.
            var items = new FormDictionary
                            {
                                new StringFormItem("Serial", Properties.Resources.PluginSerialNumber, value=>
                                                                      {
                                                                          if (string.IsNullOrEmpty(value))
                                                                              return false;

                                                                          return value.Length >= 6;

                                                                      })
                            };

            /**
             * If we don't have any serial number yet, ask fro it
             */
            if (_melbevoLicense == null || _melbevoLicense.SerialNumber == null)
            {
                // Added only when no stored Melbevo serial exists; OnRequestSerialNumberResult
                // reads this key when the cached serial is empty.
                items.Add(new StringFormItem("MelbevoSerial", Properties.Resources.MelbevoSerialNumber,
                                             value =>
                                             {
                                                 if (string.IsNullOrEmpty(value))
                                                     return false;

                                                 return value.Length >= 6;

                                             }));
            }


            var msg = new FormOverlayMessage(new FormOverlayData(items) { Title = Properties.Resources.SerialNumbers });

            // The reply goes to OnRequestSerialNumberResult, which calls the two-argument
            // overload.
            msg.ResultReceived += OnRequestSerialNumberResult;

            msg.Send();
        }

        /// <summary>
        /// Performs the cloud lookup for the given serials and maps the response status to user
        /// messages, local activation or the registration form.
        /// </summary>
        private async void ActivateOnline(string pluginSerial, string melbevoSerial)
        {

            var statusMsg = ProgressOverlayMessage.Show();

            var pluginLicense = await GetPluginLicenseInfo(pluginSerial, melbevoSerial);

            statusMsg.RequestHide();

            // A null response counts as failure, and the method returns without activating.
            if (pluginLicense == null)
            {
                UserNotification.SendError(Properties.Resources.ActivationFailureMessage,
                    Properties.Resources.ActivationFailureCaption);                           
                return;
            }

            switch (pluginLicense.RequestResult.Status)
            {
                case ObjectStatus.Success:
                {
                    if (string.IsNullOrEmpty(pluginLicense.UnlockCode))
                    {
                        UserNotification.SendError(Properties.Resources.UnlockCodeRetrievalFailureErrorMessage,
                                                   Properties.Resources.ActivationFailureCaption);
                        break;
                    }

                    SerialNumber = pluginSerial;
                    // The unlock code is split into two 4-character halves to match the local
                    // fields, so "AB12CD34" gives "AB12" and "CD34"; ActivateLocally joins them
                    // again. The code must have at least 8 characters.
                    UnlockCode = pluginLicense.UnlockCode.Substring(0, 4);
                    UnlockCode2 = pluginLicense.UnlockCode.Substring(4, 4);

                    ActivateLocally();
                }
                    break;
                case ObjectStatus.ServerConnectionFailure:
                    UserNotification.SendError(Properties.Resources.ActivationServerCommunicationFailureMessage,
                        Properties.Resources.ActivationFailureCaption);
                    // After the error message, control continues in the Success branch: a response
                    // that still has an unlock code is activated, and one without it also shows
                    // the retrieval error.
                    goto case ObjectStatus.Success;

                case ObjectStatus.InvalidLicensee:
                case ObjectStatus.InvalidRegistrationKey:
                case ObjectStatus.InvalidSerialNumber:
                case ObjectStatus.IntegrityFailure:
                case ObjectStatus.SerialNumberDoesNotMatchLicense:
                    UserNotification.SendError(Properties.Resources.InvalidSerialNumberErrorMessage,
                        Properties.Resources.ActivationFailureCaption);
                    break;

                case ObjectStatus.LicenseeNotFound:
                case ObjectStatus.UnregisteredLicensee:
                case ObjectStatus.NeedsRegistrationInformation:
                {
                    // Registration details saved earlier, or an empty license if none are stored,
                    // prefill the form so the user doesn't retype them.
                    var storedLic = GetTempLicense();

                    var email = new StringFormItem("Email", Properties.Resources.EmailAddress, s =>
                                                                                {
                                                                                    if (string.IsNullOrWhiteSpace(s))
                                                                                        return false;

                                                                                    if (!s.Contains("@") ||
                                                                                        !s.Contains(".") ||
                                                                                        s.Length < 6 )
                                                                                        return false;

                                                                                    var i = s.IndexOf("@",
                                                                                        StringComparison.Ordinal);
                                                                                    // An "@" in the last position fails.
                                                                                    if (i >= (s.Length - 1))
                                                                                        return false;

                                                                                    if (s.IndexOf(".", i,
                                                                                            StringComparison.
                                                                                                Ordinal) < 0)
                                                                                        return false;

                                                                                    return true;
                                                                                })
                    { IsRequired = true, Value = storedLic.EmailAddress };

                    string name = null;
                    // Rebuilds a full name from the stored parts; with no first name the field
                    // starts empty even if a last name is stored.
                    if (!string.IsNullOrEmpty(storedLic.FirstName))
                    {
                        name = storedLic.FirstName;
                        if (!string.IsNullOrEmpty(storedLic.LastName))
                            name = string.Concat(name, ' ', storedLic.LastName);
                    }

                    // OnRegistrationDataResult reads these keys back; City, State and Country are
                    // nested in the "Address2" group.
                    var items = new FormDictionary
                                    {
                                        new StringFormItem("Name", Properties.Resources.Name)
                                            {IsRequired = true, Value = name},
                                        new StringFormItem("Company", "Company")
                                            {IsRequired = true, Value = storedLic.Company},
                                        new StringFormItem("Address", Properties.Resources.Address)
                                            {IsRequired = true, Value = storedLic.Address},
                                        new SingleLineFormItem("Address2", Properties.Resources.Address,
                                            new FormDictionary
                                            {
                                                new StringFormItem("City", Properties.Resources.City)
                                                    {IsRequired = true, MaxLength = 20, Value = storedLic.City},
                                                new StringFormItem("State", Properties.Resources.State)
                                                    {IsRequired = true, MaxLength = 2, Value = storedLic.State},
                                                new StringFormItem("Country", "Country")
                                                    {IsRequired = true, MaxLength = 20, Value = storedLic.Country}
                                            }),
                                        new StringFormItem("Zip", Properties.Resources.ZipCode, s =>
                                                                                                {
                                                                                                    if (string.IsNullOrWhiteSpace(s))
                                                                                                        return false;

                                                                                                    // Zip needs at least 5 characters. It passes if the
                                                                                                    // whole value parses as an int, or if every
                                                                                                    // non-digit is a hyphen: "12345" passes by parse,
                                                                                                    // "12345-6789" by the hyphen rule, and "AB123"
                                                                                                    // fails.
                                                                                                    if (s.Length < 5)
                                                                                                        return false;

                                                                                                    int v;
                                                                                                    if (int.TryParse(s, out v))
                                                                                                        return true;

                                                                                                    return s
                                                                                                        .Where(ch => !char.IsDigit(ch)).All(ch => ch == '-');

                                                                                                }) {IsRequired = true, 
                                                                                                    MaxLength = 10,
                                                                                                    Value = storedLic.ZipCode},
                                        email,
                                        new StringFormItem("ConfirmEmail", Properties.Resources.ConfirmEmail, s =>
                                                                                                   {
                                                                                                       if (string.IsNullOrWhiteSpace(s))
                                                                                                           return false;

                                                                                                       if (!s.Contains("@") ||
                                                                                                           !s.Contains(".") ||
                                                                                                           s.Length < 6)
                                                                                                           return false;

                                                                                                       // Compared with the email field's current value, so
                                                                                                       // the confirmation must match exactly, including
                                                                                                       // case.
                                                                                                       if (s != email.Value)
                                                                                                           return false;

                                                                                                       return true;
                                                                                                   })
                                            {
                                            IsRequired
                                                                                                       = true, Value = storedLic.EmailAddress
                                            }
                                    };

                    var msg = new FormOverlayMessage(new FormOverlayData(items){Title = Properties.Resources.RegistrationInformation});
                    // The submitted data goes to OnRegistrationDataResult, which activates with
                    // it.
                    msg.ResultReceived += OnRegistrationDataResult;
                    msg.Send();
                }
                    break;
                case ObjectStatus.Expired:
                    UserNotification.SendError(Properties.Resources.ExpiredLicenseErrorMessage,
                        Properties.Resources.ActivationFailureCaption);
                    break;
                
                case ObjectStatus.MultipleUseOfSerialNumber:
                    UserNotification.SendWarning(Properties.Resources.SerialNumberMultipleUseWarningMessage,
                                              Properties.Resources.Warning);
                    // Shows a warning only; activation then goes on exactly as for Success.
                    goto case ObjectStatus.Success;
                
                case ObjectStatus.InvalidRegistrationNumber:
                    UserNotification.SendError(Properties.Resources.InvalidRegistrationNumberErrorMessage,
                                               Properties.Resources.ActivationFailureCaption);
                    break;
                
                case ObjectStatus.ObjectRequestFailed:
                case ObjectStatus.AmbiguousKeyPunch:
                    UserNotification.SendError(Properties.Resources.ActivationServerCommunicationFailureMessage,
                                               Properties.Resources.ActivationFailureCaption);
                    break;
                
                default:
                    // Any status not handled above throws; because the method is async void, the
                    // exception is raised on the synchronization context rather than returned to a
                    // caller.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private async void OnRegistrationDataResult(object sender, FormOverlayResult e)
        {
            // Unlike the serial and unlock-code forms, only an Ok result continues here.
            if (e.Result != OverlayMessageResult.Ok)
                return;

            var nameItem = e.Data["Name"];

            var name = nameItem.Value as string;

            string firstName;
            string lastName;
            if (name != null && (!string.IsNullOrEmpty(name) && name.Contains(" ")))
            {
                // The first space-separated word becomes the first name and the rest, trimmed,
                // becomes the last name: "A B C" gives "A" and "B C". A name without a space is
                // used whole as the first name.
                firstName = name.Split(' ')[0];
                lastName = name.Replace(firstName, string.Empty).Trim();
            }
            else
            {
                firstName = name;
                lastName = string.Empty;
            }

            var address2 = (SingleLineFormItem)e.Data["Address2"];

            // The registration number and serial come from this view model's state; the serial was
            // set when the serial numbers were requested.
            var lic = new PluginLicense
                          {
                              Address = e.Data["Address"].Value as string,
                              City = address2.Items["City"].Value as string,
                              State = address2.Items["State"].Value as string,
                              Country = address2.Items["Country"].Value as string,
                              Company = e.Data["Company"].Value as string,
                              EmailAddress = e.Data["Email"].Value as string,
                              FirstName = firstName,
                              LastName = lastName,
                              RegistrationNumber = RegistrationNumber,
                              SerialNumber = SerialNumber,
                              ZipCode = e.Data["Zip"].Value as string
                          };

            // Saved before activation, so a later registration form can prefill from it even if
            // activation fails.
            StoreTempLicense(lic);

            var statusMsg = ProgressOverlayMessage.Show();

            // This uses _melbevoLicense, which is loaded only in ActivateOnline. The registration
            // path is reached only from there.
            var result = await ActivateLicense(lic);

            statusMsg.RequestHide();

            OnActivationResult(result);
        }

        /// <summary>
        /// Shared end of both activation paths; turns the provider's result into the next step or a
        /// notification.
        /// </summary>
        private void OnActivationResult(ActivationResult result)
        {
            switch (result)
            {
                case ActivationResult.Activated:
                    PerformNextAction();
                    break;
                case ActivationResult.InvalidSerialNumber:
                    UserNotification.SendError(Properties.Resources.InvalidSerialNumberErrorMessage, Properties.Resources.ActivationFailureCaption);
                    break;
                case ActivationResult.SerialNumberOverused:
                    UserNotification.SendWarning(Properties.Resources.SerialNumberMultipleUseWarningMessage,
                                              Properties.Resources.Warning);
                    // Overuse is only a warning: the plugin is still sent to the install screen.
                    InstallPlugin();
                    break;

                case ActivationResult.ApprovingPartyResponseFailure:
                    UserNotification.SendError(Properties.Resources.ActivationGenericFailureMessage, Properties.Resources.ActivationFailureCaption);
                    break;


                case ActivationResult.InvalidUnlockCode:
                    UserNotification.SendError(Properties.Resources.InvalidUnlockCodeErrorMessage,
                        Properties.Resources.ActivationFailureCaption);
                    break;

                case ActivationResult.LicenseExpired:
                    UserNotification.SendError(Properties.Resources.ExpiredLicenseErrorMessage, Properties.Resources.ActivationFailureCaption);
                    break;

                default:
                    // Any result not listed here throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void PerformNextAction()
        {

            /** 
             * The arguments are rready to go, proivided by earier run of this applicaiton
             */
            var arguments = new List<string>(Environment.GetCommandLineArgs());
            // The first element of GetCommandLineArgs is the program path, so it is removed before
            // parsing.
            arguments.RemoveAt(0);

            var parser = new Arguments(arguments);

            // In Active startup mode the main window closes after activation; any other mode opens
            // the install screen.
            if (parser.Action == Arguments.StartupAction.Active)
            {
                var msg = new MainWindowMsg(MainWindowMsgType.Close);
                msg.Send();
            }
            else
            {
                InstallPlugin();
            }
        }

        private void StoreTempLicense(PluginLicense license)
        {
            // Writes the license as JSON to a fixed ".tmp" file in the system folder, which
            // GetTempLicense reads from the same path.
            var serialized = JsonConvert.SerializeObject(license);
            
            var filePath = Path.Combine(Locations.SystemFolderPath, ".tmp");
            
            if (System.IO.File.Exists(serialized))
                System.IO.File.Delete(serialized);

            System.IO.File.WriteAllText(filePath, serialized);
        }
        /// <summary>
        /// Returns the saved registration details, or an empty license when the file is missing or
        /// can't be parsed; a parse failure is logged as a warning instead of thrown.
        /// </summary>
        private PluginLicense GetTempLicense()
        {
            var filePath = Path.Combine(Locations.SystemFolderPath, ".tmp");

            if (System.IO.File.Exists(filePath))
            {
                try
                {
                    return JsonConvert.DeserializeObject<PluginLicense>(System.IO.File.ReadAllText(filePath));
                }
                catch (Exception e)
                {
                    Core.Logger.Warn(e.Message,e);
                }
            }

            return new PluginLicense();
        }

        private void InstallPlugin()
        {
            // Opens the install screen on the main view with a new install view model for the
            // current package; if no package was received, it passes null.
            var msg = new MainScreenMessage("InstallPlugin", new InstallPluginViewModel(_package));
            msg.Send();
        }

        private Task<ActivationResult> ActivateLicense(PluginLicense license)
        {
            // Runs activation on the thread pool, passing the Melbevo registration and serial
            // numbers as a pair; _melbevoLicense must already be loaded.
            return Task.Run(() => _licenseProvider.ActivateLicense(license,
                new Tuple<string, string>(_melbevoLicense.RegistrationNumber, _melbevoLicense.SerialNumber)));
        }

        private void OnRequestSerialNumberResult(object sender, FormOverlayResult e)
        {
            if (e.Result == OverlayMessageResult.Abort)
                return;

            // A direct cast is used here because ActivateOnline always adds the "Serial" field.
            var pluginSerial = (string)e.Data["Serial"].Value;

            if (string.IsNullOrEmpty(pluginSerial))
                return;

            SerialNumber = pluginSerial;

            /**
             * If we have a melbevo license already use it.  otherwise use the serial number provided by the user
             */
            var melbevoSerial = _melbevoLicense?.SerialNumber;
            // The Melbevo form field is read only when the cached license has no serial, which
            // matches when ActivateOnline added that field.
            if (string.IsNullOrEmpty(melbevoSerial))
                melbevoSerial = (string)e.Data["MelbevoSerial"].Value;

            // Async void, so this returns before the lookup completes.
            ActivateOnline(pluginSerial, melbevoSerial);
        }

        private bool CanActivateLocally()
        {
            // Rules: the serial must be 5 to 15 characters and not blank, and both unlock codes
            // exactly 4 non-blank characters. Serial "123456" with "ab12" and "cd34" passes; a
            // 4-character serial fails.
            if (string.IsNullOrWhiteSpace(SerialNumber))
                return false;

            if (SerialNumber.Length < 5 || SerialNumber.Length > 15)
                return false;

            if (string.IsNullOrWhiteSpace(UnlockCode) || string.IsNullOrWhiteSpace(UnlockCode2))
                return false;

            if (UnlockCode.Length != 4 || UnlockCode2.Length != 4)
                return false;

            return true;
        }

        private void ActivateLocally()
        {
            // The codes are upper-cased before joining, so "ab12" and "cd34" become "AB12CD34";
            // the registration number comes from the current provider's stored provision.
            var lic = new PluginLicense
                      {
                          RegistrationNumber = RegistrationNumber,
                          SerialNumber = SerialNumber,
                          UnlockCode = UnlockCode.ToUpperInvariant() + UnlockCode2.ToUpperInvariant()
                      };

            // Runs synchronously on the calling thread, unlike the registration path's
            // ActivateLicense, which uses the thread pool.
            var result = _licenseProvider.ActivateLicense(lic, lic.UnlockCode, null);

            OnActivationResult(result);
        }

        #endregion
    }

}
