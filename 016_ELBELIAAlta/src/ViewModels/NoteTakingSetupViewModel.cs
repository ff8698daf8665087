/*
 * Holds the note-taking setup choices: an observer count that starts at 1 and a collection order
 * that starts at plot first. The two boolean properties show the order as a pair of radio choices;
 * each reads and writes CollectionOrder, whose generated setter raises change notices for both.
 */
#nullable enable
using CommunityToolkit.Mvvm.ComponentModel;
using ELBELIA.Alta.Messaging;
using DorneBex.Mvvm.ViewModel;

namespace ELBELIA.Alta.ViewModels;

/// <summary>
/// The number of observers taking notes and whether notes go plot by plot or trait by trait.
/// </summary>
public sealed partial class NoteTakingSetupViewModel : ScreenViewModel<NoteTakingSetupMessage>
{
	[ObservableProperty]
	private int _observerCount = 1;

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(PlotFirstSelected), nameof(TraitFirstSelected))]
	private NoteTakingCollectionOrder _collectionOrder = NoteTakingCollectionOrder.PlotFirst;

	public bool PlotFirstSelected
	{
		get => CollectionOrder == NoteTakingCollectionOrder.PlotFirst;
		// Setting false selects the other order, so clearing one choice always picks the opposite
		// one.
		set => CollectionOrder = value ? NoteTakingCollectionOrder.PlotFirst : NoteTakingCollectionOrder.TraitFirst;
	}

	public bool TraitFirstSelected
	{
		get => CollectionOrder == NoteTakingCollectionOrder.TraitFirst;
		set => CollectionOrder = value ? NoteTakingCollectionOrder.TraitFirst : NoteTakingCollectionOrder.PlotFirst;
	}
}
