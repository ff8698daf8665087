namespace Windows.Win32.Foundation;

/// <summary>
/// The Win32 BOOL: zero is false, any other value is true.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.CsWin32", "0.3.228+ace19d4827.RR")]
internal readonly struct BOOL
{
    internal readonly int Value;

    internal BOOL(int value) => Value = value;

    public static implicit operator bool(BOOL value) => value.Value != 0;

    public static implicit operator BOOL(bool value) => new BOOL(value ? 1 : 0);
}
