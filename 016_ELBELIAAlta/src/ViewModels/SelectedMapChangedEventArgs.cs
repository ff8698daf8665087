/*
 * Event data for a map selection change, carrying the previous and the new MapInfoViewModel. The
 * constructor takes the old item first and the new item second.
 */
using System;
using System.Windows.Forms;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using ELBELIA.Alta.Messaging;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage.System;
using ELBELIA.Alta.Views;
using JetBrains.Annotations;
using Mvvm.Overlay;
using Mvvm.Overlay.Lightboxes;
using MessageBox = System.Windows.MessageBox;
using System.Windows.Threading;
using ELBELIA.Alta.Map;

namespace ELBELIA.Alta.ViewModels
{
    public class SelectedMapChangedEventArgs:EventArgs
    {
        public MapInfoViewModel NewSelectedItem { get; set; }
        public MapInfoViewModel OldSelectedItem { get; set; }

        /// <summary>
        /// This is a reference comparison: two distinct view models with equal content count as
        /// changed, and two nulls count as unchanged.
        /// </summary>
        public bool Changed => !ReferenceEquals(NewSelectedItem, OldSelectedItem);

        public SelectedMapChangedEventArgs(MapInfoViewModel oldSelectedItem, MapInfoViewModel selectedItem)
        {
            NewSelectedItem = selectedItem;
            OldSelectedItem = oldSelectedItem;
        }
    }
}
