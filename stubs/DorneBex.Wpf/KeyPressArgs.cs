// Stands in for DorneBex.Mvvm.ViewModel.KeyPressArgs of the maker's libraries (it names a WPF key, so it lives in the WPF stand-in): a key press a handler may mark handled.
using System;
using System.Windows.Input;

namespace DorneBex.Mvvm.ViewModel
{
    public class KeyPressArgs : EventArgs
    {
        public KeyPressArgs(Key key, ModifierKeys modifiers = ModifierKeys.None)
        {
            Key = key;
            Modifiers = modifiers;
        }

        public Key Key { get; }

        public ModifierKeys Modifiers { get; }

        public bool Handled { get; set; }
    }
}
