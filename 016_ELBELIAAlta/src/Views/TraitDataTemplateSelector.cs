/*
 * Picks a template for trait cells: device-sourced traits get DeviceTraitTemplate, every other
 * data source gets CustomTraitTemplate, and other items go to the base selector.
 */
using ELBELIA.Alta.ViewModels;
using ELBELIA.Alta.Map;
using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.Alta.Views;

public class TraitDataTemplateSelector : DataTemplateSelector
{
	/// <summary>
	/// If either property is left unset, the cells it covers get null from SelectTemplate.
	/// </summary>
	public DataTemplate? CustomTraitTemplate { get; set; }
	public DataTemplate? DeviceTraitTemplate { get; set; }

	public override DataTemplate? SelectTemplate(object item, DependencyObject container)
	{
		if (item is TemplateDataTraitCellViewModel viewModel)
		{
			if(viewModel.Trait.DataSource == TraitDataSource.Device)
			{
				return DeviceTraitTemplate;
			}
			else
			{
				return CustomTraitTemplate;
			}
		}
		else
		{
			return base.SelectTemplate(item, container);
		}
	}
}
