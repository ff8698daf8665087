// Stands in for DorneBex.Mvvm.Mvvm of the maker's MVVM library: the process-wide current application.
namespace DorneBex.Mvvm
{
    public static class Mvvm
    {
        public static IApplication? Current { get; set; }
    }
}
