/*
 * Sorts SystemMapInfo items by Name with an ordinal, culture-free comparison, so uppercase sorts
 * first: "Zone" comes before "apple".
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta.Storage.System;

namespace ELBELIA.Alta.ViewModels
{
    internal class MapInfoComparer : IComparer<SystemMapInfo>
    {
        public int Compare(SystemMapInfo x, SystemMapInfo y)
        {
            return string.CompareOrdinal(x.Name, y.Name);
        }
    }
}
