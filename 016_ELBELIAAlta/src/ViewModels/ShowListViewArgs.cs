/*
 * Event data holding the name of a map that was added, stored exactly as passed, including null.
 */
using System;
using GalaSoft.MvvmLight.Messaging;
using Mvvm.Overlay.Lightboxes;

namespace ELBELIA.Alta.ViewModels
{
    public class ShowListViewArgs : EventArgs
    {
        public string MapNameAdded { get; set; }
        
        public ShowListViewArgs(string mapNameAdded)
        {
            MapNameAdded = mapNameAdded;
        }
    }
}
