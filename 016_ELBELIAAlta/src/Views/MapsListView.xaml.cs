/*
 * Gives the maps list a minimum height of 120, then raises that minimum to the list's rendered
 * height when SettingsPanelLoaded runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ELBELIA.Alta.Views
{
    public partial class MapsListView : UserControl
    {
        public MapsListView()
        {
            InitializeComponent();
            MapsList.MinHeight = 120.0;
        }

        private void SettingsPanelLoaded(object sender, RoutedEventArgs e)
        {
            // Rounds up, so 130.4 becomes 131.
            MapsList.MinHeight = Math.Ceiling(MapsList.ActualHeight);
        }
    }
}
