/*
 * Code-behind for the keypad view tied to TenKeyViewModel; it swallows right mouse button presses.
 */
using DorneBex.Core;
using ELBELIA.Alta.ViewModels;
using System.Windows.Input;

namespace ELBELIA.Alta.Views;

[AutoView(typeof(TenKeyViewModel))]
public partial class TenKeyKeyboard
{
	public TenKeyKeyboard() : base()
	{	
		InitializeComponent();
	}

	protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
	{
		base.OnPreviewMouseRightButtonDown(e);

		// Marking the preview event handled keeps ordinary handlers on child elements from seeing
		// the right-button press.
		e.Handled = true;
	}
}
