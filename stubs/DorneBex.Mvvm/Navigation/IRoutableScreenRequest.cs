// Stands in for DorneBex.Mvvm.IRoutableScreenRequest of the maker's MVVM library: a screen request reachable by route name.
using System.Collections.Generic;

namespace DorneBex.Mvvm
{
    public interface IRoutableScreenRequest
    {
        string RouteName { get; }

        void ApplyQueryAttributes(IDictionary<string, string> parameters);
    }
}
