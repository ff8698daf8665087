namespace Windows.Win32.Foundation
{
  /// <summary>
  /// The Win32 BOOL: zero is false, any other value is true.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplay("{Value}")]
  [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.2.164-beta+187018bf44")]
  internal readonly struct BOOL
  {
    internal readonly int Value;

    internal BOOL(int value) => Value = value;

    internal BOOL(bool value) => Value = value ? 1 : 0;

    public static implicit operator bool(BOOL value) => value.Value != 0;

    public static implicit operator BOOL(bool value) => new BOOL(value);

    public static explicit operator BOOL(int value) => new BOOL(value);
  }
}
