/*
 * Passes key presses sent through the default weak-reference messenger to every currently enabled
 * key-handler plugin. It registers for the message at construction and unregisters on Dispose.
 */
using CommunityToolkit.Mvvm.Messaging;
using DorneBex.Core;
using DorneBex.Mvvm.Notification;
using ELBELIA.Alta.Messaging;
using ELBELIA.Plugins;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Alta.Listeners;

[Injectable(InjectAs.Singleton)]
public sealed class KeyListener : IDisposable
{
    private readonly IPluginRegistryServiceFacade<IKeyHandler> _keyHandlerFacade;

    public KeyListener(IPluginRegistryServiceFacade<IKeyHandler> keyHandlerFacade)
    {
        _keyHandlerFacade = keyHandlerFacade ?? throw new ArgumentNullException(nameof(keyHandlerFacade));

        WeakReferenceMessenger.Default.RegisterSafe<GenericMessage<KeyEventMessage>>(this, WhenKeyIsPressed);
    }

    public void Dispose()
    {
        WeakReferenceMessenger.Default.Unregister<GenericMessage<KeyEventMessage>>(this);
    }

    private void WhenKeyIsPressed(object recipient, GenericMessage<KeyEventMessage> message)
    {
        ArgumentNullException.ThrowIfNull(message);

        var key = message.Content.Key;
        var modifierKeys = message.Content.ModifierKeys;

        // The enabled handlers are read again on each press, so plugins enabled or disabled later
        // are picked up. Each handler receives the same key and modifier keys in turn.
        foreach (var enabledServiceInterface in _keyHandlerFacade.EnabledServiceInterfaces)
        {
            enabledServiceInterface.HandleKeyPress(key, modifierKeys);
        }
    }
}
