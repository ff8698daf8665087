/*
 * Code-behind for a streaming diagnostic view that keeps its text box showing the newest text.
 * Once the control has loaded, it also disables the vertical scroll bar of the nearest enclosing
 * ScrollViewer.
 */
using System.Windows;
using System.Windows.Controls;
using ELBELIA.Alta.Views;

namespace ELBELIA.Devices.Plugin.H2.Views
{
    public partial class DebugStreamingDiagnosticView : UserControl, IView
    {
        public DebugStreamingDiagnosticView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// On each text change this focuses the box, moves the caret to the end and scrolls there,
        /// so appended lines stay visible.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = (TextBox)sender;
            textBox.Focus();
            textBox.CaretIndex = textBox.Text.Length;
            textBox.ScrollToEnd();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ScrollViewer scrollViewer = FindParentScrollViewer(this); // Get the Parent Scrollviewer of UserControl
            if (scrollViewer != null)
                scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
        }

        /// <summary>
        /// Walks up the Parent chain and steps to TemplatedParent only when Parent is null. It
        /// returns the first ScrollViewer it meets, which may be the view itself, or null at the
        /// top.
        /// </summary>
        private static ScrollViewer FindParentScrollViewer(FrameworkElement view)
        {
            while (true)
            {
                if (view == null)
                    return null;
                if (view is ScrollViewer)
                    return view as ScrollViewer;
                if (view.Parent == null && view.TemplatedParent != null)
                    view = view.TemplatedParent as FrameworkElement;
                else
                    view = view.Parent as FrameworkElement;
            }
        }
    }
}
