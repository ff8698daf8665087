// Stands in for DorneBex.Mvvm.AppIcon of the maker's MVVM library: the icons the program names.
namespace DorneBex.Mvvm
{
    public enum AppIcon
    {
        None,
        ArrowLeft,
        ArrowRight,
        BarChartLineFill,
        BinocularsFill,
        BluetoothSamplerFill,
        BoxSeam,
        Collection,
        Connection,
        DatabaseEditFill,
        Delete,
        Download,
        MaterialGear,
        Moisture,
        MoisturePercent,
        PictureInPicture,
        PinEdgeFill,
        QuickNote,
        Refresh,
        ServerGenerate,
        Starburst,
        Sync,
        TestWeight,
        Timer,
        Toolbar,
        UploadCloud,
        Weight,
        WrenchFill,
    }
}
