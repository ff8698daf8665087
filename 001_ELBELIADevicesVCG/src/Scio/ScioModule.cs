/*
 * Manages a SCiO NIR sensor attached to an H3 grain gage through a service API client, which is
 * either the real client or an emulated one. It connects with retries, polls connection status
 * while diagnostics run, and exports stored scans when an export is pending and the export
 * interval has elapsed. Each scan is tagged with a plot id built from field location and cycle,
 * then its constituent values are offset, stored in per-constituent data source properties and
 * pushed into the gage's measurement aggregator as sub-sample data. The constituent properties are
 * rebuilt from the service's active crop models by UpdateModelInfo, so that call must precede
 * scans for results to land in dedicated properties. Connection flags, settings and the moisture
 * property are shared with the owning gage.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Properties;
using ELBELIA.Devices.Scio;
using ELBELIA.Devices.Scio.Api;
using ELBELIA.Devices.VCG.Commands;
using ELBELIA.Devices.VCG.DeviceProperties;
using ELBELIA.Devices.VCG.Emulator.H3;
using ELBELIA.Devices.VCG.Properties;

namespace ELBELIA.Devices.VCG.Scio
{
	/// <summary>
	/// Device module that owns the SCiO properties, their registration with the owning H3 gage, and
	/// the connection, scan and export flow.
	/// </summary>
	public class ScioModule : DeviceModule
	{
		/// <summary>
		/// With TryRetryConnect's inclusive loop this gives up to five connect attempts.
		/// </summary>
		internal const int MaxConnectRetries = 4;
		/// <summary>
		/// Milliseconds between connect attempts; ResetDevice also uses it as the timeout for the
		/// reset command.
		/// </summary>
		internal const int ConnectRetryInterval = 5000;
		/// <summary>
		/// Milliseconds between status polls in PollDiagnostics (30 seconds).
		/// </summary>
		private const int IsConnectedPollInterval = 30000;

		private readonly EmulatedScioApiClient _emulatedApiClient;
		private readonly H3GrainGage _h3;
		private readonly ScioApiClient _apiClient;
		/// <summary>
		/// Constituent data sources for the active crop; may include the gage's own Moisture
		/// property, which is shared and never unregistered as a property here.
		/// </summary>
		private readonly List<DeviceProperty> _constituentDataSourceProperties;
		private DeviceProperty _cropNameDeviceProperty;
		private DeviceProperty _deviceIdDeviceProperty;
		private DeviceProperty _plotIdDeviceProperty;
		private DeviceProperty _scanIdDeviceProperty;
		private DeviceProperty _scioConnectedProperty;
		private DeviceProperty _scioCodeVersionProperty;
		private DeviceProperty _scioFirmwareVersionProperty;
		private DeviceProperty _scioLastDataSyncProperty;
		private DeviceProperty _scioLicenseExpirationDateProperty;
		private DeviceProperty _scioTemperatureProperty;
		private DeviceProperty _scioGraingageIdProperty;
		private DeviceProperty _scioScanResultErrorMsgProperty;
		private DeviceProperty _scioMoistureAliasProperty;
		private DeviceProperty _scioDataSyncEnabledProperty;
		/// <summary>
		/// While true, the data sync property handler returns early so values read from the service
		/// are not sent back to it.
		/// </summary>
		private bool _suppressDataSyncEnabledChanged;
		/// <summary>
		/// Set when a status poll finds the service disconnected and reconnecting fails; keeps
		/// later polls retrying and stops the lost-connection error from being raised again.
		/// </summary>
		private bool _reconnectPending;

		/// <summary>
		/// Minimum time since the last export before TryConnect exports pending scans again.
		/// </summary>
		public TimeSpan ExportInterval { get; set; } = TimeSpan.FromDays(7);

		public ScioModule(H3GrainGage device) : base(device.LoggerProvider.GetDeviceLogger("ScioModule"))
		{
			_apiClient = new ScioApiClient(device.LoggerProvider.GetDeviceLogger("ScioApiClient"));
			_emulatedApiClient = new EmulatedScioApiClient();
			_h3 = device;
			// Settings exist before RegisterProperties runs, and properties are registered before
			// Load is applied to this module; the constituent list is created afterwards.
			ScioSettings = new ScioSettings(_h3.ConfigurationRoot, _h3.DeviceRoot, Logger);
			RegisterProperties();
			ScioSettings.Load(this);
			_constituentDataSourceProperties = new List<DeviceProperty>();
		}

		private void RegisterProperties()
		{
			Logger.Debug("Registering Scio properties");
			// Connected and temperature are backed by module members; the remaining diagnostics
			// are detached properties that hold their own values.
			_scioConnectedProperty = RegisterProperty(() => IsConnected, new DevicePropertyMetadata(Resource.ScioModule_SCiO_Connected), new DevicePropertyValueMetadata(new YesNoBooleanFormatter())).AsDiagnostic(this, ReservedPropertyGroupings.MoistureCategory);
			// Temperature accepts any float range with 2 decimals and is stored in Celsius, with
			// Fahrenheit offered as an alternate unit.
			_scioTemperatureProperty = RegisterProperty(() => Temperature, new DevicePropertyMetadata(Resource.ScioModule_SCiO_Temperature), new DevicePropertyValueMetadata(new DecimalPropertyValueValidator(float.MinValue, float.MaxValue, 2), new DecimalValueFormatter(2, 1), new DevicePropertyUnits(JS.Common.Units.Unit.Celsius, JS.Common.Units.Unit.Celsius, JS.Common.Units.Unit.Farenheit))).AsDiagnostic(this, ReservedPropertyGroupings.MoistureCategory);
			_scioCodeVersionProperty = RegisterDetachedProperty<string>("ScioCodeVersion", new DevicePropertyMetadata(Resource.ScioModule_SCiO_Code_Version));
			_scioCodeVersionProperty.AsDiagnostic(ReservedPropertyGroupings.MoistureCategory);
			_scioCodeVersionProperty.AsInfo(ReservedPropertyGroupings.SensorInfo);
			_scioFirmwareVersionProperty = RegisterDetachedProperty<string>("ScioFirmwareVersion", new DevicePropertyMetadata(Resource.ScioModule_SCiO_Firmware_Version));
			_scioFirmwareVersionProperty.AsDiagnostic(ReservedPropertyGroupings.MoistureCategory);
			_scioFirmwareVersionProperty.AsInfo(ReservedPropertyGroupings.SensorInfo);
			_scioLicenseExpirationDateProperty = RegisterDetachedProperty<string>("ScioExpirationDate", new DevicePropertyMetadata(Resource.ScioModule_SCiO_License_Expiration_Date));
			_scioLicenseExpirationDateProperty.AsDiagnostic(ReservedPropertyGroupings.MoistureCategory);
			_scioLicenseExpirationDateProperty.AsInfo(ReservedPropertyGroupings.SensorInfo);
			_scioLastDataSyncProperty = RegisterDetachedProperty<string>("ScioLastDataSync", new DevicePropertyMetadata(Resource.ScioModule_SCiO_Last_Data_Sync));
			_scioLastDataSyncProperty.AsDiagnostic(ReservedPropertyGroupings.MoistureCategory);
			_scioLastDataSyncProperty.AsInfo(ReservedPropertyGroupings.SensorInfo);

			// Fixes the row order of the diagnostics: connected 0, temperature 1, license 2, last
			// sync 3, code version 4, firmware 5.
			var sortOrder = 0;
			_scioConnectedProperty.SortOrder = sortOrder++;
			_scioTemperatureProperty.SortOrder = sortOrder++;
			_scioLicenseExpirationDateProperty.SortOrder = sortOrder++;
			_scioLastDataSyncProperty.SortOrder = sortOrder++;
			_scioCodeVersionProperty.SortOrder = sortOrder++;
			_scioFirmwareVersionProperty.SortOrder = sortOrder++;

			_cropNameDeviceProperty = RegisterDetachedProperty<string>("ScioCropName", new DevicePropertyMetadata(Resource.ScioModule_SCiO_Crop_Name));
			_plotIdDeviceProperty = RegisterDetachedProperty<string>("ScioPlotId", new DevicePropertyMetadata(Resource.ScioModule_ScioModule_SCiO_Plot_Id));
			_scanIdDeviceProperty = RegisterDetachedProperty<string>("ScioScanId", new DevicePropertyMetadata(Resource.ScioModule_ScioModule_SCiO_Scan_Id));
			_scioGraingageIdProperty = RegisterDetachedProperty<string>("ScioGrainGageDSP", new DevicePropertyMetadata(Resource.ScioModule_SCiO_GrainGage_DSP));
			// The scan error message is a data source aggregated with AggregationMode.First, so
			// one message per measurement is kept instead of an average.
			_scioScanResultErrorMsgProperty = RegisterDetachedProperty<string>("ScioScanResultErrorMsg", new DevicePropertyMetadata(Resource.ScioModule_SCiO_Scan_Result_ErrorMsg)).AsDataSource();
			_scioScanResultErrorMsgProperty.SortOrder = 20;
			_h3.GrainMeasurementAggregator.AddAggregatedProperty(_scioScanResultErrorMsgProperty, AggregationMode.First);
			// Alias onto the gage's Moisture property so the moisture value can be recorded under
			// a SCiO-specific name.
			_scioMoistureAliasProperty = RegisterAlias<double>("ScioMoisture", new DevicePropertyMetadata(Resource.ScioModule_Scio_Moisture, true), _h3.Moisture);

			_deviceIdDeviceProperty = RegisterProperty(() => DeviceId, new DevicePropertyMetadata(Resource.ScioModule_SCiO_Sensor_Device_ID), new DevicePropertyValueMetadata()).AsInfo(this, ReservedPropertyGroupings.SensorInfo);
			_scioDataSyncEnabledProperty = RegisterProperty<bool>(
				"ScioDataSyncEnabled",
				new DevicePropertyMetadata(Resources.ScioEnableDataSyncSettingName, Resources.ScioEnableDataSyncSettingDescription));
			// User changes to this setting are forwarded to the service by the handler below.
			_scioDataSyncEnabledProperty.ValueReceived += ScioDataSyncEnabledPropertyOnValueReceived;
			Logger.Debug("Finish Registering Scio properties");

		}

		/// <summary>
		/// Evaluated on every access, so switching EnableEmulator changes which client later calls
		/// use.
		/// </summary>
		public IScioApiClient ApiClient => _h3.EnableEmulator ? (IScioApiClient) _emulatedApiClient : _apiClient;

		public override string DisplayName => Resource.ScioModule_SCiO_NIR_Sensor;

		public override void EnableDiagnostics()
		{
			base.EnableDiagnostics();
			//if device is not connected then do not start polling 
			if (!IsConnected) return;

			// Runs in the background; the loop ends once IsDiagnosticsEnabled turns false.
			Task.Run(PollDiagnostics);
		}

		public override string ModuleName => "Scio Module";

		/// <summary>
		/// Calls UpdateStatus every IsConnectedPollInterval; any exception marks the module
		/// disconnected and the loop goes straight to its next pass.
		/// </summary>
		private async Task PollDiagnostics()
		{
			Logger.Debug("Starting SCiO diagnostic poller");
			while (IsDiagnosticsEnabled)
			{
				try
				{
					await UpdateStatus();
					await Task.Delay(IsConnectedPollInterval).ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					Logger.Error("Failed to poll SCiO connection status in diagnostics", ex);
					IsConnected = false;
				}
			}
			Logger.Debug("Exiting SCiO diagnostic poller");
		}

		public async Task UpdateStatus()
		{
			// Reconnection is attempted only when the service reports disconnected and the module
			// was connected or already retrying; a module that never connected is left alone.
			var response = await ApiClient.Status();
			if (response.ScioIsConnected != true && (IsConnected || _reconnectPending))
			{
				Logger.Info("SCiO service disconnected. Attempting to reconnect.");
				bool reconnected;
				try
				{
					// TryConnect can throw its last connect error, which is treated here as a
					// failed reconnect.
					reconnected = await TryConnect(MaxConnectRetries, ConnectRetryInterval);
				}
				catch (Exception ex)
				{
					Logger.Error("SCiO reconnect attempt failed", ex);
					reconnected = false;
				}
				// The lost-connection error is raised once per outage: after the first failure
				// _reconnectPending is true and later failures stay silent.
				if (!reconnected && !_reconnectPending)
				{
					Logger.Info("SCiO reconnect failed.");
					RaiseErrorOccurred(new ErrorEventArgs(Resource.ScioModule_Lost_Connection_Error));
				}
				if (!IsConnected)
				{
					_reconnectPending = true;
				}
			}
			else if (response.ScioIsConnected == true && IsConnected == false)
			{
				Logger.Info("SCiO service re-connected.");
			}
			// IsConnected follows the status response read at the start of this poll, overriding
			// whatever TryConnect set; a successful reconnect shows up on the next poll.
			IsConnected = response.ScioIsConnected == true;
			if (IsConnected)
			{
				_reconnectPending = false;
			}
			if (response.Temperature.HasValue)
			{
				_scioTemperatureProperty.TrySetValue(response.Temperature.GetValueOrDefault());
			}
			ScioLastDataSync = response.LastDataSync;
			// Suppression wraps the write so the setting follows the service without being sent
			// back to it; a missing DataSyncEnabled value is taken as true.
			_suppressDataSyncEnabledChanged = true;
			var dataSyncEnabled = response.DataSyncEnabled;
			ScioDataSyncEnabled = dataSyncEnabled.HasValue ? dataSyncEnabled.GetValueOrDefault() : true;
			_suppressDataSyncEnabledChanged = false;
		}

		public string ActiveCrop { get; private set; }

		public string[] AvailableCrops { get; private set; }

		public string CodeVersion
		{
			// The cast returns null until UpdateModelInfo fills the value.
			get => (string) _scioCodeVersionProperty.Value;
			private set => _scioCodeVersionProperty.SetValue(value);
		}

		public IReadOnlyList<DeviceProperty> ConstituentDataSourceProperties => _constituentDataSourceProperties;

		public string[] ConstituentNames { get; private set; }

		/// <summary>
		/// Null when the property is not set or holds something other than a string; TryConnect
		/// fills it on a successful connect.
		/// </summary>
		public string DeviceId => _deviceIdDeviceProperty?.Value as string;

		public bool IsConnected
		{
			get => GetValue<bool>();
			private set => SetValue(value);
		}

		public double Temperature => Convert.ToDouble(_scioTemperatureProperty.Value);
		public DateTime LicenseExpiration { get; private set; }

		public string ErrorMessage { get; private set; }

		public bool ScioDataSyncEnabled
		{
			get => (bool)_scioDataSyncEnabledProperty.Value;
			set => _scioDataSyncEnabledProperty.SetValue(value);
		}

		public string ScioFirmwareVersion
		{
			get => (string) _scioFirmwareVersionProperty.Value;
			private set => _scioFirmwareVersionProperty.SetValue(value);
		}

		public string ScioLastDataSync
		{
			get => (string) _scioLastDataSyncProperty.Value;
			private set => _scioLastDataSyncProperty.SetValue(value);
		}

		public ScioSettings ScioSettings { get; }

		/// <summary>
		/// Reset Moisture hardware and then delay for Moisture Initialization so that the serial port is available when this returns.
		/// </summary>
		public async Task ResetDevice()
		{
			// Blocks up to ConnectRetryInterval milliseconds waiting for the reset command; a
			// failure is logged but the delay still runs.
			var result = _h3.Commands.MoistureSensor.ResetMoistureSensor().Wait(true, ConnectRetryInterval);
			if (!result.CompletedSuccessfully)
			{
				Logger.Error("ResetMoistureSensor command failed.", result.Exception);
			}
			// sometimes scan starts too quickly after a reset and times out before completing
			await Task.Delay(1200);
		}


		/// <summary>
		/// Returns the last connect response received and the last exception caught; both can be
		/// non-null when a call threw before a later call succeeded.
		/// </summary>
		public async Task<Tuple<ConnectResponse, Exception>> TryRetryConnect(int maxRetries = MaxConnectRetries, int retryInterval = ConnectRetryInterval)
		{
			IsEnabled = true;
			Logger.Info("Determining if SCiO IsConnected");
			ConnectResponse response = null;
			Exception error = null;

			// Inclusive bound: maxRetries 4 gives attempts 0 through 4, five calls in all.
			for (var retries = 0; retries <= maxRetries; retries++)
			{
				Logger.Info("Attempting to connect Scio Service to Scio device....");
				try
				{
					response = await ApiClient.Connect();
				}
				catch (Exception ex)
				{
					Logger.Warn($"Failed to receive IsConnected response from SCiO API. attempt: {retries}", ex);
					error = ex;
					// A thrown call goes to the next attempt immediately, with no retry delay.
					continue;
				}
				// Stops on success or on the final attempt; the final attempt's error message is
				// kept even when the sensor did not connect.
				if ((response?.ScioIsConnected == true) || (retries == maxRetries))
				{
					Logger.Info($"SCiO IsConnected returned: {response?.ScioIsConnected}. Message: {response?.ErrorMessage}.");
					ErrorMessage = response?.ErrorMessage;
					break;
				}
				// No delay when either value is zero, so maxRetries 0 makes a single attempt.
				if ((retryInterval > 0) && (maxRetries > 0))
				{
					await Task.Delay(retryInterval);
				}
			}
			IsConnected = response?.ScioIsConnected == true;
			return new Tuple<ConnectResponse, Exception>(response, error);
		}


		/// <summary>
		/// Sets IsEnabled to true, exports pending scans when due and connects to the sensor through the ApiClient.
		/// </summary>
		/// <returns>true if the connection was established</returns>
		public async Task<bool> TryConnect(int maxAttempts, int retryIntervalMS)
		{
			IsEnabled = true;

			// first check if the time to export scans
			if (ScioSettings.ExportPending)
			{
				// has ExportInterval elapsed since last export
				if (DateTime.Now.Subtract(ScioSettings.LastExport) >= ExportInterval)
				{
					try
					{
						await ExportScans();
					}
					catch (Exception ex)
					{
						// log error
						Logger.Error("Failed to export scans.", ex);
						RaiseErrorOccurred(new ErrorEventArgs(Resource.Failed_to_export_SCiO_scan_data, ex));
					}
				}
			}

			// Uses the class constants for attempts and interval.
			var (connectResponse, connectError) = await TryRetryConnect(MaxConnectRetries, ConnectRetryInterval);
			IsConnected = connectResponse?.ScioIsConnected == true;
			if (IsConnected)
			{
				_deviceIdDeviceProperty.SetValue(connectResponse?.DeviceId);
				ErrorMessage = string.Empty;
				Logger.Info($"SCiO connection successful. DeviceId: {connectResponse?.DeviceId}.");
				return true;
			}
			else if (connectError != null)
			{
				throw connectError;
			}
			else
			{
				Logger.Error("SCiO Service API indicated the sensor was not connected");
				return false;
			}
		}

		public async Task<string> ExportScans()
		{
			Logger.Info("Exporting SCiO scans.");
			// Any exception from the API propagates and leaves ExportPending and LastExport
			// unchanged, so the export is tried again on a later connect.
			var exportResponse = await ApiClient.ExportScans();
			Logger.Info($"Scans exported to {exportResponse.ZipPath}.");
			ScioSettings.ExportPending = false;
			ScioSettings.LastExport = DateTime.Now;
			ScioSettings.Save(this);
			return exportResponse.ZipPath;
		}


		public async Task<SelfTestResponse> PerformSelfTestScan()
		{
			Logger.Info("Performing self-test scan");
			// this will throw an exception if any of the expected reponses indicate an problem
			await EnsureScioServiceConnection();
			var response = await ApiClient.SelfTest();
			return response;
		}

		public async Task Scan(int cycle, int subcycle)
		{
			var locationProvider = _h3.FieldLocationProvider;
			var info = locationProvider != null ? await locationProvider.GetLocation() : null;
			if (info == null)
			{
				Logger.Warn("No location information is available for SCiO scan metadata. Ensure that the H3GrainGage device has a FieldLocationProvider object.");
				// Scans continue without a location provider or location, using this fallback
				// location.
				info = new FieldLocationInfo("Unknown,", 0, 0);
			}
			// Example: map "A", range 3, row 7, cycle 2, subcycle 1 gives plot id "A-3-7-2-1";
			// optionalCategories names those five parts in order.
			var plotId = $"{info.Map}-{info.Range}-{info.Row}-{cycle}-{subcycle}";
			var optionalCategories = new[] { "map", "range", "row", "cycle", "subcycle" };
			Logger.Info($"Starting SCiO scan for {plotId}.");
			_plotIdDeviceProperty.TrySetValue(plotId);
			var grainGageId = GetGrainGageId();

			ScanResponse scanResult = null;
			try
			{
				scanResult = await ApiClient.Scan(plotId, optionalCategories, info.Latitude, info.Longitude, grainGageId);
			}
			catch (Exception ex)
			{
				Logger.Error("ScioModule SCiO scan request failed", ex);
				// Zeroes the constituents and records the error for this sub-cycle before the
				// exception leaves, so the aggregator still gets an entry.
				ResetScioScanData(ex.Message);
				// ScioDeviceException is rethrown as is; any other exception is wrapped in one
				// with the scan-failed message.
				if (ex is ScioDeviceException)
					throw;
				throw new ScioDeviceException(Resource.ScioModule_SCiO_Scan_Request_Failed, ex);
			}

			StoreScanData(scanResult, grainGageId);
			// Marks scans as pending export after the first successful scan, saving settings only
			// when the flag changes.
			if (!ScioSettings.ExportPending)
			{
				ScioSettings.ExportPending = true;
				ScioSettings.Save(this);
			}
		}

		/// <summary>
		/// Copies scan metadata into properties, applies offsets to each returned constituent,
		/// zeroes constituents the scan left out, then records everything for the current
		/// sub-cycle.
		/// </summary>
		private void StoreScanData(ScanResponse response, string grainGageId)
		{
			_cropNameDeviceProperty.TrySetValue(response.CropName);
			_plotIdDeviceProperty.TrySetValue(response.PlotId);
			_scanIdDeviceProperty.TrySetValue(response.ScanId);
			_scioScanResultErrorMsgProperty.TrySetValue(response.Errors);
			_scioGraingageIdProperty.TrySetValue(grainGageId);
			if (response.Temperature.HasValue)
			{
				_scioTemperatureProperty.TrySetValue(response.Temperature.Value);
			}
			else
			{
				Logger.Debug("Temperature not provided in SCiO scan response");
				// Clears temperature so a value from an earlier scan is not reused for this
				// sub-cycle.
				_scioTemperatureProperty.TrySetValue(null);
			}

			var constituentsProvided = new List<DeviceProperty>();

			foreach (var constituentResponse in response.Results)
			{
				var property = FindMatchingConstituentProperty(constituentResponse.Key);
				if (property == null)
				{
					Logger.Error($"Constituent data source property {constituentResponse.Key} did not exist but was returned from scan.");
					// Unknown constituents get a data source created on the fly, which also adds
					// them to the constituent list.
					property = CreateConstituentDataSource(constituentResponse.Key);
				}

				// A null value leaves the property untouched and not counted as provided, so it is
				// zeroed by the loop below.
				if (!constituentResponse.Value.HasValue)
				{
					Logger.Warn($"{constituentResponse.Key} was NULL");
				}
				else
				{
					Logger.Info($"Received constituent {constituentResponse.Key} value: {constituentResponse.Value}.");
					var offsetValue = ApplyConstituentOffset(constituentResponse.Key, constituentResponse.Value.Value);

					Logger.Info($"Constituent value is {offsetValue} after offset.");
					property.TrySetValue(offsetValue);
					constituentsProvided.Add(property);
				}
			}

			var constitentsNotProvided = new StringBuilder();
			foreach (var property in _constituentDataSourceProperties)
			{
				if (!constituentsProvided.Contains(property))
				{
					Logger.Warn("SCiO scan did not provide a result for " + property.Name);
					// Example: missing Protein and Oil build ", Protein, Oil"; each name carries
					// its own leading comma.
					constitentsNotProvided.Append(", " + property.DisplayName); //add comma before every constituent
					// Missing constituents are written as 0 rather than keeping the previous
					// scan's value.
					property.SetValue(0);
				}
			}

			//write to Error property
			if (constitentsNotProvided.Length > 0)
			{
				RaiseWarningOccurred(new WarningEventArgs(Resource.ScioModule_SCiO_Scan_no_valid_data_Message + Environment.NewLine + constitentsNotProvided.ToString() + Environment.NewLine + Resource.ScioModule_StoreScanData_Reason_ + response.Errors,
					ELBELIA.Devices.Properties.Resource.ScioModule_SCiO_Scan_Result_ErrorMsg));
				//For Outlier message interop, Include relative constituents
				if (_scioScanResultErrorMsgProperty.Value.ToString().ToLower().Contains("outlier"))
					_scioScanResultErrorMsgProperty.TrySetValue(_scioScanResultErrorMsgProperty.Value.ToString() + constitentsNotProvided.ToString());
			}
			// Runs for every scan so each sub-cycle records all SCiO properties.
			StoreSubCycleData();
		}

		/// <summary>
		/// Matches an exact, case-insensitive name first, then any property whose lower-cased name
		/// contains the given text; the second check uses the text as passed, so "protein" matches
		/// "CrudeProtein" but "Protein" only matches exactly.
		/// </summary>
		private DeviceProperty FindMatchingConstituentProperty(string constituentName)
		{
			if (constituentName == null)
			{
				return null;
			}
			var property = _constituentDataSourceProperties.FirstOrDefault(p => p.Name.Equals(constituentName, StringComparison.InvariantCultureIgnoreCase))
				?? _constituentDataSourceProperties.FirstOrDefault(p => p.Name.ToLowerInvariant().Contains(constituentName));
			if (property != null) return property;

			// Moisture names fall back to the gage's Moisture property even when it is not in the
			// constituent list.
			if (constituentName.ToLowerInvariant().Contains("moisture"))
			{
				return _h3.Moisture;
			}
			Logger.Warn("could not find existing constiutent property matching " + constituentName);
			return null;
		}


		private void ResetScioScanData(string error)
		{
			Logger.Warn($"Resetting SCiO data sources after scan error: {error}");
			foreach (var property in _constituentDataSourceProperties)
			{
				property.TrySetValue(0, true);
			}

			_scioScanResultErrorMsgProperty.TrySetValue(error, true);
			StoreSubCycleData();
		}

		private double ApplyConstituentOffset(string constituent, double value)
		{
			// While empty calibration is running or just completed, raw values are returned
			// without offsets.
			if (_h3.Commands.Calibration.CalibrationState == CalibrationCommands.State.EmptyCalibrationComplete
				|| _h3.Commands.Calibration.CalibrationState == CalibrationCommands.State.CalibrationgEmpty)
			{
				return value;
			}
			var offsets = _h3.Commands.MoistureCurve.ConstituentOffsets;
			// Offsets are keyed by lower-cased constituent name; example: a protein reading of
			// 12.3 with offset -0.5 returns 11.8, and a name with no offset is returned unchanged.
			var key = constituent.ToLowerInvariant();
			if (offsets.ContainsKey(key))
			{
				return value + offsets[key];
			}
			return value;
		}

		/// <summary>
		/// Verifies that the Scio service is connected.
		/// </summary>
		/// <exception cref="ScioDeviceException">The SCiO service was not connected.</exception>
		private async Task EnsureScioServiceConnection()
		{
			// Asks for status first and only calls Connect when the service does not report
			// connected.
			var statusResponse = await ApiClient.IsConnected();
			if (statusResponse?.ScioIsConnected != true)
			{
				Logger.Debug("SCiO service is not connected to sensor");
				var connectResponse = await ApiClient.Connect();
				if (connectResponse?.ScioIsConnected != true)
				{
					// Scio service may have lost connection or not yet reconnected.
					if (connectResponse?.ErrorMessage.Contains("") == true)
					{
						throw new ScioDeviceException(Resource.ScioModule_SCiO_Scan_Request_Failed_Device_Not_Connected_Message);
					}
					// Reached when Connect fails with no error message; it is logged and the
					// caller carries on.
					Logger.Warn("Unable to determine if SCiO is connected.");
				}
			}
		}

		private string GetGrainGageId()
		{
			// Falls back to the machine name when the DSP module has no module info or serial
			// number.
			return _h3.DspModule.ModuleInfo?.SerialNumber ?? Environment.MachineName;
		}

		public async Task UpdateModelInfo()
		{
			// Reads the crop list and license, then the active crop and its models, then rebuilds
			// the constituent data sources from those model names.
			var modelInfoResponse = await ApiClient.GetModels(true);
			AvailableCrops = modelInfoResponse.Crops.Select(m => m.CropName).ToArray();
			TrySetLicenseExpiration(modelInfoResponse.LicenseExpiredAt);

			var cropResponse = await ApiClient.GetCrop();
			ActiveCrop = cropResponse.CropName;
			ConstituentNames = cropResponse.Models;

			CreateConstituentDataSources();

			// Version details are fetched only while one of them is still empty.
			if (string.IsNullOrEmpty(CodeVersion) || string.IsNullOrEmpty(ScioFirmwareVersion))
			{
				var codeResult = await ApiClient.GetCodeVersion();
				CodeVersion = codeResult.Version;
				ScioFirmwareVersion = codeResult.FirmwareVersion;
			}
		}

		private void TrySetLicenseExpiration(string licenseExpiredAt)
		{
			// Accepts only the exact year-month-day pattern; null or any other format logs a
			// warning and keeps the previous expiration.
			if (DateTime.TryParseExact(licenseExpiredAt, "yyyy-MM-dd", null,
				System.Globalization.DateTimeStyles.AssumeLocal,
				out var expirationDate))
			{
				LicenseExpiration = expirationDate;
				// Shown in the current culture's short date format.
				_scioLicenseExpirationDateProperty.TrySetValue(LicenseExpiration.ToString("d", CultureInfo.CurrentCulture), false, true);
			}
			else
			{
				Logger.Warn($"Received unexpected license expiration date: \"{licenseExpiredAt}\".");
			}
		}

		public async Task ValidateActiveCrop()
		{
			var cropResponse = await ApiClient.GetCrop();
			// Ordinal comparison, so a case difference also counts as a mismatch and triggers a
			// reset.
			if(string.Equals(cropResponse.CropName, ActiveCrop))
			{
				return; // no need to verify further
			}

			// Scio service came back without active crop, set it back to what we have.
			Logger.Warn($"Scio Service forgot our active crop, Setting back to Local Active Crop. Local Active Crop:{ActiveCrop}, Service Crop: {cropResponse.CropName}");
			var setCropResponse = await ApiClient.SetCrop(ActiveCrop);
			if(!string.Equals(setCropResponse.CropName, ActiveCrop))
			{
				Logger.Error($"Active Crop '{ActiveCrop}' failed to set. Current Service Crop '{setCropResponse.CropName}'");
			}
		}

		/// <summary>
		/// Requires ConstituentNames to be set; tears down the old constituent sources and module
		/// registrations and then registers them again for the current crop.
		/// </summary>
		private void CreateConstituentDataSources()
		{
			// The gage's Moisture property is skipped so it is never unregistered here.
			foreach (var existingConstituentProperty in _constituentDataSourceProperties.Where(p => p != _h3.Moisture))
			{
				UnregisterDataSource(existingConstituentProperty);
				UnregisterProperty(existingConstituentProperty);
				_h3.GrainMeasurementAggregator.RemoveAggregatedProperty(existingConstituentProperty);
			}
			_constituentDataSourceProperties.Clear();

			UnRegisterScioModuleProperties();

			RegisterScioModuleProperties();
			// UnRegisterScioModuleProperties cleared IsConnected, so it is set back after
			// registration.
			IsConnected = true;
		}

		private void RegisterScioModuleProperties()
		{
			_scioScanResultErrorMsgProperty.AsDataSource();
			_h3.GrainMeasurementAggregator.AddAggregatedProperty(_scioScanResultErrorMsgProperty, AggregationMode.First);

			_scioConnectedProperty.AsDiagnostic(this, ReservedPropertyGroupings.MoistureCategory);
			_scioTemperatureProperty.AsDiagnostic(this, ReservedPropertyGroupings.MoistureCategory);
			_scioCodeVersionProperty.AsDiagnostic(this, ReservedPropertyGroupings.MoistureCategory);
			_scioLicenseExpirationDateProperty.AsDiagnostic(this, ReservedPropertyGroupings.MoistureCategory);
			_scioFirmwareVersionProperty.AsDiagnostic(this, ReservedPropertyGroupings.MoistureCategory);
			_scioLastDataSyncProperty.AsDiagnostic(this, ReservedPropertyGroupings.MoistureCategory);
			_scioDataSyncEnabledProperty.AsSetting(VCGPropertyGroups.SystemSettings);

			bool moistureRegistered = false;
			// Only the first name containing "moisture" (any case) is tied to the gage's Moisture
			// property; later moisture-like names get their own data sources.
			foreach (var constituent in ConstituentNames)
			{
				if (constituent.ToLowerInvariant().Contains("moisture") && !moistureRegistered)
				{
					// moisture
					_cropNameDeviceProperty.AsDependency(_h3.Moisture);
					_plotIdDeviceProperty.AsDependency(_h3.Moisture);
					_scanIdDeviceProperty.AsDependency(_h3.Moisture);
					_scioGraingageIdProperty.AsDependency(_h3.Moisture);
					_scioScanResultErrorMsgProperty.AsDependency(_h3.Moisture);
					_scioMoistureAliasProperty.AsDependency(_h3.Moisture);
					_scioTemperatureProperty.AsDependency(_h3.Moisture);
					_constituentDataSourceProperties.Add(_h3.Moisture);
					moistureRegistered = true;
				}
				else
				{
					// other constituents
					_ = CreateConstituentDataSource(constituent);
				}
			}
		}

		/// <summary>
		/// Reverses RegisterScioModuleProperties and leaves IsConnected false.
		/// </summary>
		public void UnRegisterScioModuleProperties()
		{
			UnregisterDiagnostic(_scioConnectedProperty, ReservedPropertyGroupings.MoistureCategory);
			UnregisterDiagnostic(_scioTemperatureProperty, ReservedPropertyGroupings.MoistureCategory);
			UnregisterDiagnostic(_scioCodeVersionProperty, ReservedPropertyGroupings.MoistureCategory);
			UnregisterDiagnostic(_scioLicenseExpirationDateProperty, ReservedPropertyGroupings.MoistureCategory);
			UnregisterDiagnostic(_scioFirmwareVersionProperty, ReservedPropertyGroupings.MoistureCategory);
			UnregisterDiagnostic(_scioLastDataSyncProperty, ReservedPropertyGroupings.MoistureCategory);
			UnregisterDataSource(_scioScanResultErrorMsgProperty);
			UnregisterSetting(_scioDataSyncEnabledProperty);
			
			_h3.Moisture.UnregisterDependency(_cropNameDeviceProperty.Name);
			_h3.Moisture.UnregisterDependency(_plotIdDeviceProperty.Name);
			_h3.Moisture.UnregisterDependency(_scanIdDeviceProperty.Name);
			_h3.Moisture.UnregisterDependency(_scioGraingageIdProperty.Name);
			_h3.Moisture.UnregisterDependency(_scioScanResultErrorMsgProperty.Name);
			_h3.GrainMeasurementAggregator.RemoveAggregatedProperty(_scioScanResultErrorMsgProperty);
			_h3.Moisture.UnregisterDependency(_scioMoistureAliasProperty.Name);
			_h3.Moisture.UnregisterDependency(_scioTemperatureProperty.Name);

			// Constituent sources are removed from the aggregator and as data sources, but stay in
			// the list and stay registered as properties.
			foreach (var existingConstituentProperty in _constituentDataSourceProperties)
			{
				_h3.GrainMeasurementAggregator.RemoveAggregatedProperty(existingConstituentProperty);
				UnregisterDataSource(existingConstituentProperty);
			}

			IsConnected = false;
		}

		/// <summary>
		/// Registers a percent property with four decimals and adds it to the list and to the
		/// aggregator as an averaged value; example: "protein" is shown as "Protein".
		/// </summary>
		private DeviceProperty CreateConstituentDataSource(string constituent)
		{
			var displayName = constituent;
			if (char.IsLower(constituent[0]))
				displayName = char.ToUpperInvariant(constituent[0]) + constituent.Substring(1);
			var validator = new DecimalPropertyValueValidator(float.MinValue, float.MaxValue, 4);
			var formatter = new DecimalValueFormatter(5, 4);
			var units = new DevicePropertyUnits(JS.Common.Units.Unit.Percent, JS.Common.Units.Unit.Percent, JS.Common.Units.Unit.Percent);
			DeviceProperty property;
			try
			{
				property = RegisterDetachedProperty<double>(constituent, new DevicePropertyMetadata(displayName), new DevicePropertyValueMetadata(validator, formatter, units)).AsDataSource();
				_constituentDataSourceProperties.Add(property);
				_h3.GrainMeasurementAggregator.AddAggregatedProperty(property, AggregationMode.Average);
			}
			catch (ArgumentException ex)
			{
				_h3.Logger.ErrorFormatted($"Unable to Add Detached Property '{constituent}' ex:{ex.Message}");
				property = GetProperty(constituent);
			}
			return property;
		}

		/// <summary>
		/// Pushes each constituent and each fixed SCiO property into the aggregator for the current
		/// sub-cycle and observer, together with the flush flag and one shared minimum-weight
		/// result.
		/// </summary>
		private void StoreSubCycleData()
		{
			Logger.Info($"Setting SCiO sub-cycle {_h3.CurrentSubCycle} data with moisture {_h3.Moisture.DisplayValue}{_h3.Moisture.DisplayUnits}");
			var isMinimumWeightMet = _h3.GrainMeasurementAggregator.WasCycleMinimumWeightMet(_h3.CurrentObserver, _h3.CurrentSubCycle);
			foreach (var constituent in _constituentDataSourceProperties)
			{
				_h3.GrainMeasurementAggregator.AddSubSampleData(constituent, _h3.CurrentSubCycle, _h3.CurrentObserver, constituent.Value, _h3.IsFlush, isMinimumWeightMet);
			}
			_h3.GrainMeasurementAggregator.AddSubSampleData(_scioMoistureAliasProperty, _h3.CurrentSubCycle, _h3.CurrentObserver, _scioMoistureAliasProperty.Value, _h3.IsFlush, isMinimumWeightMet);
			_h3.GrainMeasurementAggregator.AddSubSampleData(_cropNameDeviceProperty, _h3.CurrentSubCycle, _h3.CurrentObserver, _cropNameDeviceProperty.Value, _h3.IsFlush, isMinimumWeightMet);
			_h3.GrainMeasurementAggregator.AddSubSampleData(_plotIdDeviceProperty, _h3.CurrentSubCycle, _h3.CurrentObserver, _plotIdDeviceProperty.Value, _h3.IsFlush, isMinimumWeightMet);
			_h3.GrainMeasurementAggregator.AddSubSampleData(_scanIdDeviceProperty, _h3.CurrentSubCycle, _h3.CurrentObserver, _scanIdDeviceProperty.Value, _h3.IsFlush, isMinimumWeightMet);
			_h3.GrainMeasurementAggregator.AddSubSampleData(_scioGraingageIdProperty, _h3.CurrentSubCycle, _h3.CurrentObserver, _scioGraingageIdProperty.Value, _h3.IsFlush, isMinimumWeightMet);
			_h3.GrainMeasurementAggregator.AddSubSampleData(_scioScanResultErrorMsgProperty, _h3.CurrentSubCycle, _h3.CurrentObserver, _scioScanResultErrorMsgProperty.Value, _h3.IsFlush, isMinimumWeightMet);
			_h3.GrainMeasurementAggregator.AddSubSampleData(_scioTemperatureProperty, _h3.CurrentSubCycle, _h3.CurrentObserver, _scioTemperatureProperty.Value, _h3.IsFlush, isMinimumWeightMet);
		}

		public async Task SetActiveCrop(string cropName)
		{
			try
			{
				// The crop property is updated only after the service accepts the new crop; on
				// failure the error is wrapped and the model info is not refreshed.
				await ApiClient.SetCrop(cropName);
				_cropNameDeviceProperty.SetValue(cropName);
			}
			catch (Exception ex)
			{
				var message = string.Format(Resource.ScioModule_Failed_To_Set_Active_Crop_To_0_Message, cropName);
				Logger.Error(message, ex);
				throw new DeviceCommandException(message, ex);
			}
			// Rebuilds constituent data sources for the models of the new crop.
			await UpdateModelInfo();
		}

		/// <summary>
		/// Async void event handler, so every exception is caught and logged here instead of
		/// escaping.
		/// </summary>
		private async void ScioDataSyncEnabledPropertyOnValueReceived(object sender, DevicePropertyValueReceivedEventArgs e)
		{
			if (_suppressDataSyncEnabledChanged)
			{
				return;
			}
			try
			{
				// Sends the property's current value after checking the service is connected.
				await SetDataSyncEnabled(ScioDataSyncEnabled);
			}
			catch (Exception ex)
			{
				Logger.Error("Failed to set SCiO data sync", ex);
			}
		}

		public async Task<DataSyncResponse> SetDataSyncEnabled(bool enable)
		{
			Logger.Info(string.Format("Setting Data Sync to {0}", enable));
			await EnsureScioServiceConnection();
			var response = await ApiClient.DataSync(enable);
			return response;
		}

		/// <summary>
		/// This module provides no description provider.
		/// </summary>
		public override IDescriptionProvider DescriptionProvider => null;

		public override void RefreshSettings()
		{
			ScioSettings.Load(this);
		}

		public override void SaveSettings()
		{
			ScioSettings.Save(this);
		}

		protected void RaiseErrorOccurred(ErrorEventArgs e)
		{
			// Errors and warnings are reported through the owning gage rather than raised by the
			// module itself.
			_h3.NotifyErrorOccurred(e);
		}

		protected void RaiseWarningOccurred(WarningEventArgs e)
		{
			_h3.NotifyWarningOccurred(e);
		}
	}
}
