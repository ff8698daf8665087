/*
 * Maps each HarvestImage value to a bitmap loaded from the application's own resources through a
 * pack URI, giving timer and cycle icons in selected and unselected forms.
 */
using System;
using System.Windows.Media;
using ELBELIA.Alta.NoteTaking;

namespace ELBELIA.Alta.ViewModels.Helpers
{
    public class HarvestImages : IHarvestImageProvider
	{
		/// <summary>
		/// Every call builds a new BitmapImage rather than reusing one, and any enum value not
		/// listed here throws ArgumentOutOfRangeException.
		/// </summary>
		public ImageSource GetImageSource(HarvestImage image)
		{
			switch (image)
			{
				case HarvestImage.SelectedCountdownTimer:
                    return new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Icons/Harvest/timerSelected.png"));
				case HarvestImage.CountdownTimer:
                    return new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Icons/Harvest/timer.png"));
				case HarvestImage.SelectedCycle:
                    return new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Icons/Harvest/cycleSelected.png"));
				case HarvestImage.Cycle:
                    return new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Icons/Harvest/cycle.png"));
				default:
					throw new ArgumentOutOfRangeException("image");
			}
		}
	}
}
