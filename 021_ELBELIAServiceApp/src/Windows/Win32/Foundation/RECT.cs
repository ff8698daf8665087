/*
 * A Win32 rectangle stored by its four edges, converting both ways to System.Drawing.Rectangle,
 * which stores a position and a size.
 */
namespace Windows.Win32.Foundation
{
  /// <summary>
  /// A rectangle by its left, top, right and bottom edges.
  /// </summary>
  [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.2.164-beta+187018bf44")]
  internal partial struct RECT
  {
    internal int left;
    internal int top;
    internal int right;
    internal int bottom;

    internal RECT(global::System.Drawing.Rectangle value) : this(value.Left, value.Top, value.Right, value.Bottom) { }

    internal RECT(int left, int top, int right, int bottom)
    {
      this.left = left;
      this.top = top;
      this.right = right;
      this.bottom = bottom;
    }

    internal readonly int Width => right - left;

    internal readonly int Height => bottom - top;

    /// <summary>
    /// Example: Rectangle(10, 20, 30, 40) gives left 10, top 20, right 40 and bottom 60. Converting
    /// back gives width 40 - 10 = 30 and height 60 - 20 = 40.
    /// </summary>
    public static implicit operator global::System.Drawing.Rectangle(RECT value) => new global::System.Drawing.Rectangle(value.left, value.top, value.Width, value.Height);

    public static implicit operator RECT(global::System.Drawing.Rectangle value) => new RECT(value);
  }
}
