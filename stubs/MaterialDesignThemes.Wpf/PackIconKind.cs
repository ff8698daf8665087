// Stands in for MaterialDesignThemes.Wpf.PackIconKind (MaterialDesignThemes): the names of the icons a PackIcon shows (only those the views name).
namespace MaterialDesignThemes.Wpf;

public enum PackIconKind
{
    AlertCircleOutline,
    AlertOutline,
    CheckCircle,
    HelpCircle,
    PriorityHigh,
}
