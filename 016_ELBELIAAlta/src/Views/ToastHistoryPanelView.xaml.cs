namespace ELBELIA.Alta.Views;
/// <summary>
/// Interaction logic for ToastHistoryPanelView.xaml
/// </summary>
public partial class ToastHistoryPanelView
{
	public ToastHistoryPanelView() : base()
	{
		// Builds the element tree declared in the XAML for the notification history panel.
		InitializeComponent();
	}
}
