using System.Windows.Controls;

namespace ELBELIA.Alta.Views.Controls
{
    /// <summary>
    /// Frame of a toolbox panel: a header over its content.
    /// </summary>
    public class Toolbox : HeaderedContentControl
    {
    }
}
