/*
 * A view model that holds the user's choice of navigation pattern (sequential, serpentine or
 * circular, each in two numbered variants) and of a primary direction, and derives the secondary
 * direction from that pair. Choosing a primary direction recomputes the secondary direction and,
 * for West or East, hides the circular patterns; choosing a pattern recomputes the secondary
 * direction too. SetupNavigation loads the selection from a navigation service's current
 * navigator, and GetNavigationData turns the selection, a start position and an observer count
 * into HarvestSetupNavigationData. The navigation order read from the plugin accessor decides
 * whether circular patterns can be shown and which reserved name the data gets. After disposal
 * both commands return without doing anything.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Messaging.Navigation;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Plugins;
using DorneBex.Mvvm.ViewModel;
using ELBELIA.Alta.Builtins;

namespace ELBELIA.Alta.ViewModels;

/// <summary>
/// The view model for the navigation pattern setup UI.
/// </summary>
public sealed partial class NavigationPatternSetupViewModel : ViewModelBase
{
    /// <summary>
    /// The navigation order is read through this accessor each time it is needed, so it is not
    /// stored in this view model.
    /// </summary>
    private readonly IPluginAccessor _pluginAccessor;

    /// <summary>
    /// Set by Dispose and checked first by both commands, which return without changing anything
    /// once it is true.
    /// </summary>
    private bool _disposed = false;

    /// <summary>
    /// Gets or sets whether random navigation should be used.
    /// </summary>
    [ObservableProperty]
    private bool _enableRandomNavigation;

    /// <summary>
    /// Gets or sets the navigation pattern selection.
    /// </summary>
    [ObservableProperty]
    private NavigationPatternSelection _patternSelection;

    /// <summary>
    /// Gets or sets the primary direction.
    /// </summary>
    [ObservableProperty]
    private NavigationDirection _primaryDirection;

    /// <summary>
    /// Gets or sets the secondary direction.
    /// </summary>
    [ObservableProperty]
    private NavigationDirection _secondaryDirection;

    /// <summary>
    /// Backing value of ShowCircularPatterns; the getter also checks the navigation order, so true
    /// here does not by itself show circular patterns.
    /// </summary>
    private bool _showCircularPatterns;

    public NavigationPatternSetupViewModel(IPluginAccessor pluginAccessor)
    {
        _pluginAccessor = pluginAccessor;

        // PatternSelection still holds its default Sequential1 here, so the secondary direction
        // becomes East, and the circular flag becomes true only under the Harvest order.
        SelectPrimaryDirection(NavigationDirection.North);
        // Serpentine1 differs from the default Sequential1, so the early return is not taken, and
        // North with Serpentine1 gives East as the secondary direction.
        SelectNavigationPattern(NavigationPatternSelection.Serpentine1);
    }

    /// <summary>
    /// Gets or set whether the circular patterns should be shown.
    /// </summary>
    public bool ShowCircularPatterns
    {
        // Under the NoteTaking order circular patterns stay hidden whatever the stored flag is;
        // the setter changes only the stored flag.
        get => _pluginAccessor.Plugins.NavigationServices.NavigationOrder != NavigationOrder.NoteTaking && _showCircularPatterns;
        set => SetProperty(ref _showCircularPatterns, value);
    }

    /// <summary>
    /// Generates the navigation data from the current setup.
    /// </summary>
    /// <returns>The navigation data.</returns>
    public NavigationData GetNavigationData(PlotPosition startPosition, int observerCount)
    {
        // The two numbered variants of each kind give the same pattern here; the variant reaches
        // the data only through SecondaryDirection.
        var pattern = PatternSelection switch
        {
            NavigationPatternSelection.Circular1 or NavigationPatternSelection.Circular2 => NavigationPattern.Circular,
            NavigationPatternSelection.Sequential1 or NavigationPatternSelection.Sequential2 => NavigationPattern.Sequential,
            _ => NavigationPattern.Serpentine
        };

        // Only the NoteTaking and Harvest orders are accepted; any other order throws, so a caller
        // needs one of these two orders.
        var name = _pluginAccessor.Plugins.NavigationServices.NavigationOrder switch
        {
            NavigationOrder.NoteTaking => ReservedNavigation.NoteTaking,
            NavigationOrder.Harvest => ReservedNavigation.Harvest,
            _ => throw new ArgumentOutOfRangeException()
        };
        var navigationData = new HarvestSetupNavigationData(name,
                                                _pluginAccessor.Plugins.NavigationServices.NavigationOrder,
                                                observerCount,
                                                startPosition,
                                                pattern,
                                                PrimaryDirection,
                                                SecondaryDirection,
                                                EnableRandomNavigation);

        return navigationData;
    }

    /// <summary>
    /// Sets up the navigation settings for the give navigation service.
    /// </summary>
    /// <remarks>This method configures the navigation service's basic navigation direction and pattern based
    /// on the current setup of <see cref="NavigationPatternSetupViewModel"/>.</remarks>
    /// <param name="navigationService">The built-in navigation service to set up.</param>
    public void SetupNavigation(BuiltInNavigationService navigationService)
    {
        // With no current navigator these fall back to North, East and Serpentine, which selects
        // Serpentine1.
        NavigationDirection primaryDirection = navigationService.CurrentNavigator?.CurrentPrimaryDirection ?? NavigationDirection.North;
        NavigationDirection secondaryDirection = navigationService.CurrentNavigator?.CurrentSecondaryDirection ?? NavigationDirection.East;
        NavigationPattern pattern = navigationService.CurrentNavigator?.Pattern ?? NavigationPattern.Serpentine;

        // The variant follows the secondary direction, North or East giving variant 1 and South or
        // West giving variant 2; for example Sequential with West selects Sequential2.
        switch (pattern)
        {
            case NavigationPattern.Circular:
                switch (secondaryDirection)
                {
                    case NavigationDirection.North:
                    case NavigationDirection.East:
                        // Setting PatternSelection directly skips SelectNavigationPattern, so the
                        // secondary direction is not recomputed here; SelectPrimaryDirection below
                        // recomputes it.
                        PatternSelection = NavigationPatternSelection.Circular1;
                        break;
                    case NavigationDirection.South:
                    case NavigationDirection.West:
                        PatternSelection = NavigationPatternSelection.Circular2;
                        break;
                    default:
                        // Any secondary direction other than the four handled ones throws, as does
                        // any pattern other than the three handled ones below.
                        throw new ArgumentOutOfRangeException();
                }
                break;
            case NavigationPattern.Sequential:
                switch (secondaryDirection)
                {
                    case NavigationDirection.North:
                    case NavigationDirection.East:
                        PatternSelection = NavigationPatternSelection.Sequential1;
                        break;
                    case NavigationDirection.South:
                    case NavigationDirection.West:
                        PatternSelection = NavigationPatternSelection.Sequential2;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                break;
            case NavigationPattern.Serpentine:
                switch (secondaryDirection)
                {
                    case NavigationDirection.North:
                    case NavigationDirection.East:
                        PatternSelection = NavigationPatternSelection.Serpentine1;
                        break;
                    case NavigationDirection.South:
                    case NavigationDirection.West:
                        PatternSelection = NavigationPatternSelection.Serpentine2;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        // The secondary direction is recomputed from the table rather than taken from the
        // navigator; for example Serpentine with primary East and secondary North selects
        // Serpentine1, and the table then gives North again.
        SelectPrimaryDirection(primaryDirection);

        // Under NoteTaking a North or South primary only clears the circular flag without changing
        // the pattern, so this call also turns a circular selection into the matching sequential
        // one.
        if (_pluginAccessor.Plugins.NavigationServices.NavigationOrder == NavigationOrder.NoteTaking)
        {
            HideCircularPatterns();
        }
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        // Set after the base disposal so both commands become no-ops from then on.
        _disposed = true;
    }

    private void AssignSecondary()
    {
        // Uses the current PatternSelection, so it must run after any change to the pattern or to
        // the primary direction.
        SecondaryDirection = DetermineSecondary(PatternSelection);
    }

    /// <summary>
    /// Variant 1 gives East for a North or South primary and North for a West or East primary,
    /// while variant 2 gives West or South; the kind of pattern does not change the result, so
    /// Serpentine2 with East gives South just as Sequential2 does.
    /// </summary>
    private NavigationDirection DetermineSecondary(NavigationPatternSelection pattern)
        => pattern switch
        {
            NavigationPatternSelection.Sequential1 when PrimaryDirection is NavigationDirection.North or NavigationDirection.South => NavigationDirection.East,
            NavigationPatternSelection.Sequential1 when PrimaryDirection is NavigationDirection.West or NavigationDirection.East => NavigationDirection.North,
            NavigationPatternSelection.Sequential2 when PrimaryDirection is NavigationDirection.North or NavigationDirection.South => NavigationDirection.West,
            NavigationPatternSelection.Sequential2 when PrimaryDirection is NavigationDirection.West or NavigationDirection.East => NavigationDirection.South,
            NavigationPatternSelection.Circular1 when PrimaryDirection is NavigationDirection.North or NavigationDirection.South => NavigationDirection.East,
            NavigationPatternSelection.Circular1 when PrimaryDirection is NavigationDirection.West or NavigationDirection.East => NavigationDirection.North,
            NavigationPatternSelection.Circular2 when PrimaryDirection is NavigationDirection.North or NavigationDirection.South => NavigationDirection.West,
            NavigationPatternSelection.Circular2 when PrimaryDirection is NavigationDirection.West or NavigationDirection.East => NavigationDirection.South,
            NavigationPatternSelection.Serpentine1 when PrimaryDirection is NavigationDirection.North or NavigationDirection.South => NavigationDirection.East,
            NavigationPatternSelection.Serpentine1 when PrimaryDirection is NavigationDirection.West or NavigationDirection.East => NavigationDirection.North,
            NavigationPatternSelection.Serpentine2 when PrimaryDirection is NavigationDirection.North or NavigationDirection.South => NavigationDirection.West,
            NavigationPatternSelection.Serpentine2 when PrimaryDirection is NavigationDirection.West or NavigationDirection.East => NavigationDirection.South,
            _ => throw new ArgumentOutOfRangeException(nameof(pattern), pattern, null)
        };

    private void HideCircularPatterns()
    {
        // A circular selection keeps its variant number when replaced; Circular and Sequential
        // variants of the same number map to the same secondary direction, so SecondaryDirection
        // stays correct without being recomputed.
        if (PatternSelection is NavigationPatternSelection.Circular1 or NavigationPatternSelection.Circular2)
            PatternSelection = PatternSelection == NavigationPatternSelection.Circular1 ? NavigationPatternSelection.Sequential1 : NavigationPatternSelection.Sequential2;

        ShowCircularPatterns = false;
    }

    /// <summary>
    /// The RelayCommand attribute generates a command that calls this method with the command
    /// parameter.
    /// </summary>
    [RelayCommand]
    private void SelectNavigationPattern(NavigationPatternSelection pattern)
    {
        if (_disposed)
            return;

        // Choosing the pattern that is already selected returns before the secondary direction is
        // recomputed.
        if (PatternSelection == pattern)
            return;

        PatternSelection = pattern;
        SecondaryDirection = DetermineSecondary(pattern);
    }

    [RelayCommand]
    private void SelectPrimaryDirection(NavigationDirection primary)
    {
        if (_disposed)
            return;

        // No equality check here, unlike pattern selection, so every call recomputes the secondary
        // direction and the circular visibility.
        PrimaryDirection = primary;

        AssignSecondary();

        // A West or East primary hides circular patterns and replaces a circular selection; a
        // North or South primary shows them only under the Harvest order.
        if (primary is NavigationDirection.West or NavigationDirection.East)
        {
            HideCircularPatterns();
        }
        else
        {
            ShowCircularPatterns = _pluginAccessor.Plugins.NavigationServices.NavigationOrder == NavigationOrder.Harvest;
        }
    }

    /// <summary>
    /// Represents the different navigation patterns.
    /// </summary>
    public enum NavigationPatternSelection
    {
        /// <summary>
        /// Sequential 1 pattern.
        /// </summary>
        Sequential1,
        /// <summary>
        /// Sequential 2 pattern.
        /// </summary>
        Sequential2,
        /// <summary>
        /// Serpentine 1 pattern.
        /// </summary>
        Serpentine1,
        /// <summary>
        /// Serpentine 2 pattern.
        /// </summary>
        Serpentine2,
        /// <summary>
        /// Circular 1 pattern.
        /// </summary>
        Circular1,
        /// <summary>
        /// Circular 2 pattern.
        /// </summary>
        Circular2
    }
}
