/*
 * Chooses a template for an observation from its trait's data type: dates get DateTemplate,
 * pick-list strings get ListItemTemplate, and everything else gets DefaultTemplate.
 */
using ELBELIA.Alta.Map;
using ELBELIA.Alta.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.Alta.Views;

public class TraitItemTemplateSelector : DataTemplateSelector
{
	/// <summary>
	/// None of these has a default value, so each must be assigned before its case can return a
	/// template.
	/// </summary>
	public DataTemplate DateTemplate { get; set; }
	public DataTemplate DefaultTemplate { get; set; }
	public DataTemplate ListItemTemplate { get; set; }

	public override DataTemplate? SelectTemplate(object item, DependencyObject container)
	{
		if (item is CombineObservationViewModel viewModel)
		{
			DataType dataType = viewModel.Trait.DataType;
			switch (dataType)
			{
				case DataType.Date:
					return DateTemplate;
				// Because of the when guard, strings that are not pick lists go on to
				// DefaultTemplate.
				case DataType.String when viewModel.Trait.IsPickList:
					return ListItemTemplate;
				default:
					return DefaultTemplate;
			}
		}
		else
		{
			return base.SelectTemplate(item, container);
		}
	}

}
