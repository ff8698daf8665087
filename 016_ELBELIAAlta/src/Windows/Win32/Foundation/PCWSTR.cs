using System.Diagnostics;

namespace Windows.Win32.Foundation;

/// <summary>
/// Represents a pointer to a zero-terminated buffer of 16-bit Unicode (UTF-16) characters.
/// </summary>
[DebuggerDisplay("{DebuggerDisplay}")]
[global::System.Runtime.CompilerServices.SkipLocalsInitAttribute]
internal readonly unsafe struct PCWSTR : global::System.IEquatable<PCWSTR>
{
    /// <summary>
    /// The raw value of the pointer.
    /// </summary>
    internal readonly char* Value;

    /// <summary>
    /// Initializes a new instance of the <see cref="PCWSTR"/> struct.
    /// </summary>
    /// <param name="value">The raw pointer value.</param>
    internal PCWSTR(char* value) => Value = value;

    /// <summary>
    /// Explicit in this direction so that a read-only pointer is not silently handed to code that
    /// writes through char*.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.CsWin32", "0.3.228+ace19d4827.RR")]
    [global::System.Runtime.CompilerServices.SkipLocalsInitAttribute]
    public static explicit operator char*(PCWSTR value) => value.Value;

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.CsWin32", "0.3.228+ace19d4827.RR")]
    [global::System.Runtime.CompilerServices.SkipLocalsInitAttribute]
    public static implicit operator PCWSTR(char* value) => new(value);

    /// <summary>
    /// Equality compares addresses only, so two separate buffers holding the same text are not
    /// equal.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.CsWin32", "0.3.228+ace19d4827.RR")]
    [global::System.Runtime.CompilerServices.SkipLocalsInitAttribute]
    public bool Equals(PCWSTR other) => this.Value == other.Value;

    /// <inheritdoc/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.CsWin32", "0.3.228+ace19d4827.RR")]
    [global::System.Runtime.CompilerServices.SkipLocalsInitAttribute]
    public override bool Equals(object? obj) => obj is PCWSTR other && this.Equals(other);

    /// <inheritdoc/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.CsWin32", "0.3.228+ace19d4827.RR")]
    [global::System.Runtime.CompilerServices.SkipLocalsInitAttribute]
    public override int GetHashCode() => unchecked((int)this.Value);

    /// <summary>
    /// Gets the number of characters up to the first null character (exclusive).
    /// </summary>
    internal int Length
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.CsWin32", "0.3.228+ace19d4827.RR")]
        [global::System.Runtime.CompilerServices.SkipLocalsInitAttribute]
        get
        {
            // A null pointer has length 0 and is never dereferenced.
            char* p = this.Value;
            if (p is null)
            {
                return 0;
            }

            // Scans until the first '\0'; the buffer must be terminated or the scan runs past its
            // end.
            while (*p != '\0')
            {
                p++;
            }

            // checked makes the call throw rather than wrap when a string is longer than
            // int.MaxValue chars.
            return checked((int)(p - this.Value));
        }
    }

    /// <inheritdoc/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.CsWin32", "0.3.228+ace19d4827.RR")]
    [global::System.Runtime.CompilerServices.SkipLocalsInitAttribute]
    public override string? ToString() => this.Value is not null ? new string(this.Value) : null;

    /// <summary>
    /// Gets a read-only memory region pointed to by this pointer.
    /// </summary>
    /// <returns>A read only memory region.</returns>
    internal global::System.ReadOnlySpan<char> AsSpan() => this.Value is not null ? new global::System.ReadOnlySpan<char>(this.Value, this.Length) : default;

    /// <summary>See <see cref="ToString"/>.</summary>
    private string DebuggerDisplay => ToString();
}
