/*
 * Exposes a four-pane layout: each pane's content, selected quad view and height, the left and
 * right column widths and sidebar visibility, with change notification and cleanup. SetQuadContent
 * places a view, given as an instance or by name, at a pane index and reports success as a bool.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using GalaSoft.MvvmLight;
using ELBELIA.Alta.Views;

namespace ELBELIA.Plugins.Services
{
    /// <summary>
    /// T is covariant, so a host over a derived quad view type can be passed where
    /// IQuadViewHost&lt;IQuadView&gt; is expected, as OnLoadQuadScreen takes it.
    /// </summary>
    public interface IQuadViewHost<out T> : ICleanup, INotifyPropertyChanged where T : IQuadView
    {
        IView Quad1Content { get; }
        IView Quad2Content { get; }
        IView Quad3Content { get; }
        IView Quad4Content { get; }

        GridLength Quad1Height { get; set; }
        T SelectedQuad1 { get; }

        GridLength Quad2Height { get; set; }
        T SelectedQuad2 { get; }

        GridLength Quad3Height { get; set; }
        T SelectedQuad3 { get; }

        GridLength Quad4Height { get; set; }
        T SelectedQuad4 { get; }

        GridLength QuadLeftWidth { get; set; }
        GridLength QuadRightWidth { get; set; }

        bool ShowSidebars { get; set; }

        IEnumerable<IQuadView> AvailableQuadViews { get; }

        bool SetQuadContent(IQuadView quadView, int quadIndex);
        bool SetQuadContent(string name, int quadIndex);
    }
}
