using CommunityToolkit.Mvvm.ComponentModel;

using ELBELIA.Alta.Properties;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;

using DorneBex.Mvvm.ViewModel;

namespace ELBELIA.Alta.ViewModels.Diagnostics;

public sealed partial class DiagnosticPropertyViewModel : ViewModelBase
{
    /// <summary>
    /// A single lock orders connect, disconnect, value and error updates, which may arrive on
    /// different threads.
    /// </summary>
    private readonly object _lock = new object();
    /// <summary>
    /// Starts false, so values received before NotifyConnected are ignored. Only a value that
    /// already exists when this object is built is shown at construction.
    /// </summary>
    private bool _connected;
    private IDeviceDiagnostic _property;

    /// <summary>
    /// Initializes a new instance of <see cref="DiagnosticPropertyViewModel"/>
    /// </summary>
    /// <param name="property">The <see cref="IDeviceDiagnostic"/> from which gets the information from.</param>
    public DiagnosticPropertyViewModel(IDeviceDiagnostic property)
    {
        _property = property;
        _property.ValueReceived += PropertyValueReceived;
        _property.QueryError += WhenPropertyQueryErrorOccurs;

        // If a property already has a value on start, show the converted value. Otherwise, it's updated later when the value is recieved.
        if (property.Value is not null)
        {
            GetPropertyValue();
        }

        GetPropertyUnits();
    }

    public bool Advanced => _property.Advanced;

    [ObservableProperty] private string _propertyUnits;

    [ObservableProperty] private string _propertyValue;

    public string PropertyName => _property.DisplayName;

    /// <summary>
    /// Called when the parent diagnostics view model is notified the device is connected.
    /// </summary>
    public void NotifyConnected()
    {
        lock (_lock)
        {
            _connected = true;
            GetPropertyValue();
            GetPropertyUnits();
        }
    }

    /// <summary>
    /// Called when the parent diagnostics view model is notified the device is disconnected.
    /// </summary>
    public void NotifyDisconnected()
    {
        lock (_lock)
        {
            _connected = false;
            PropertyUnits = string.Empty;
            // While disconnected, the value shows a not-available text and the units are blank.
            PropertyValue = Resource.DiagnosticPropertyViewModel_NotifyDisconnected_N_A;
        }
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        // The handlers are removed from _property as it is at disposal time. That can be a
        // different object from the one subscribed to in the constructor if a sender replaced it.
        _property.ValueReceived -= PropertyValueReceived;
        _property.QueryError -= WhenPropertyQueryErrorOccurs;
    }

    private void GetPropertyUnits()
    {
        PropertyUnits = DevicePropertyFormatter.ConvertToDisplayUnitsShort(_property.DevicePropertyUnits);
    }

    private void GetPropertyValue()
    {
        PropertyValue = DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(_property);
    }

    private void PropertyValueReceived(object sender, DevicePropertyValueReceivedEventArgs e)
    {
        lock (_lock)
        {
            // Ignore updates if disconnected.
            if (_connected is false)
            {
                return;
            }

            // The sender becomes the source for later reads. If the sender is not an
            // IDeviceDiagnostic, the field is set to null.
            _property = (sender as IDeviceDiagnostic)!;

            if (_property is null)
            {
                return;
            }

            GetPropertyValue();
            GetPropertyUnits();
        }
    }

    private void WhenPropertyQueryErrorOccurs(object sender, ExceptionEventArgs e)
    {
        lock (_lock)
        {
            // Errors that arrive while disconnected are dropped, so the not-available text is
            // kept.
            if (_connected)
            {
                PropertyUnits = string.Empty;
                PropertyValue = Resource.DiagnosticPropertyViewModel_WhenPropertyQueryErrorOccurs_Error;
            }
        }
    }
}
