using System.Diagnostics;

namespace Windows.Win32.Foundation;

/// <summary>
/// Represents a pointer to a zero-terminated buffer of 16-bit Unicode (UTF-16) characters.
/// </summary>
[DebuggerDisplay("{DebuggerDisplay,nq}")]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.CsWin32", "0.3.228+ace19d4827.RR")]
[global::System.Runtime.CompilerServices.SkipLocalsInitAttribute]
internal readonly unsafe struct PWSTR : global::System.IEquatable<PWSTR>
{
    /// <summary>
    /// The raw value of the pointer.
    /// </summary>
    internal readonly char* Value;

    /// <summary>
    /// Initializes a new instance of the <see cref="PWSTR"/> struct.
    /// </summary>
    /// <param name="value">The raw pointer value.</param>
    internal PWSTR(char* value) => Value = value;

    /// <inheritdoc cref="PWSTR(char*)"/>
    internal PWSTR(nint value) : this((char*)value)
    {
    }

    /// <summary>
    /// Unlike PCWSTR, this conversion is implicit because a writable pointer may be used wherever
    /// char* is expected.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.CsWin32", "0.3.228+ace19d4827.RR")]
    [global::System.Runtime.CompilerServices.SkipLocalsInitAttribute]
    public static implicit operator char*(PWSTR value) => value.Value;

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.CsWin32", "0.3.228+ace19d4827.RR")]
    [global::System.Runtime.CompilerServices.SkipLocalsInitAttribute]
    public static implicit operator PWSTR(char* value) => new(value);

    /// <summary>
    /// Compares addresses only, as Equals does; text content is never compared.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.CsWin32", "0.3.228+ace19d4827.RR")]
    [global::System.Runtime.CompilerServices.SkipLocalsInitAttribute]
    public static bool operator ==(PWSTR left, PWSTR right) => left.Value == right.Value;

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.CsWin32", "0.3.228+ace19d4827.RR")]
    [global::System.Runtime.CompilerServices.SkipLocalsInitAttribute]
    public static bool operator !=(PWSTR left, PWSTR right) => !(left == right);

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.CsWin32", "0.3.228+ace19d4827.RR")]
    [global::System.Runtime.CompilerServices.SkipLocalsInitAttribute]
    public bool Equals(PWSTR other) => this.Value == other.Value;

    /// <inheritdoc/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.CsWin32", "0.3.228+ace19d4827.RR")]
    [global::System.Runtime.CompilerServices.SkipLocalsInitAttribute]
    public override bool Equals(object? obj) => obj is PWSTR other && this.Equals(other);

    /// <inheritdoc/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.CsWin32", "0.3.228+ace19d4827.RR")]
    [global::System.Runtime.CompilerServices.SkipLocalsInitAttribute]
    public override int GetHashCode() => unchecked((int)this.Value);

    /// <inheritdoc/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.CsWin32", "0.3.228+ace19d4827.RR")]
    [global::System.Runtime.CompilerServices.SkipLocalsInitAttribute]
    public override string ToString() => new PCWSTR(this.Value).ToString();

    /// <summary>
    /// A writable pointer widens implicitly to the read-only form, and both keep the same address.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.CsWin32", "0.3.228+ace19d4827.RR")]
    [global::System.Runtime.CompilerServices.SkipLocalsInitAttribute]
    public static implicit operator PCWSTR(PWSTR value) => new(value.Value);

    /// <summary>
    /// Gets the number of characters up to the first null character (exclusive).
    /// </summary>
    internal int Length => new PCWSTR(this.Value).Length;

    /// <summary>
    /// Gets a writable memory region pointed to by this pointer.
    /// </summary>
    /// <returns>A writable memory region.</returns>
    internal global::System.Span<char> AsSpan() => this.Value is not null ? new global::System.Span<char>(this.Value, this.Length) : default;

    /// <summary>See <see cref="ToString"/>.</summary>
    private string DebuggerDisplay => ToString();
}
