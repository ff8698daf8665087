/*
 * Toolbar toggle that shows or hides a floating ten-key pad. It is not exclusive and does not
 * request the harvest screen. Its selected state tracks the pad's visibility through
 * IsVisibleChanged, so hiding the pad elsewhere also deselects the button.
 */
using System.Windows;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Views;
using DorneBex.Core;
using Microsoft.Extensions.Logging;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Alta.Builtins;

[Injectable(InjectAs.Transient)]
public sealed class TenKeyHarvestButton : HarvestButton
{
	private readonly IFloatingTenKey _floatingTenKey;

	public TenKeyHarvestButton(IFloatingTenKey floatingTenKey, ILoggerFactory loggerFactory)
		: base(loggerFactory)
	{
		_floatingTenKey = floatingTenKey ?? throw new ArgumentNullException(nameof(floatingTenKey));

		// Unsubscribed in Dispose.
		floatingTenKey.IsVisibleChanged += WhenTenKeyVisibilityChanges;

		// Some hardcoded values
		Icon = DorneBex.Wpf.ButtonIcons.Calculator;
		SortOrder = 50;
	}

	public override bool IsExclusiveSelection => false;
	public override bool IsHarvestScreenRequester => false;
	public override string Name => "TenKey";

	/// <summary>
	/// Always clickable, whatever the harvest state.
	/// </summary>
	protected override bool CanClick() => true;

	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);
		_floatingTenKey.IsVisibleChanged -= WhenTenKeyVisibilityChanges;
	}

	protected override Task OnClick()
	{
		if (IsSelected)
		{
			_floatingTenKey.Hide();
			IsSelected = false;
		}
		else
		{
			_floatingTenKey.Show();
			IsSelected = true;
		}

		return Task.CompletedTask;
	}

	private void WhenTenKeyVisibilityChanges(object sender, DependencyPropertyChangedEventArgs e)
	{
		// Keeps the selection in step with the pad when its visibility changes outside OnClick.
		IsSelected = _floatingTenKey.IsVisible;
	}
}
