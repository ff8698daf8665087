/*
 * Contracts for the harvest screen's combined observations: a manager holding the tracker and the
 * button, a button that opens the observation dialog for given plots and a trait time, a tracker
 * that hands out plot positions, and the harvest setup pages, which report validity and handle
 * next and back.
 */
namespace ELBELIA.Alta.Harvest
{
    public interface ICombineObservationManager
    {
        bool IsAutomaticObservationPopupEnabled { get; set; }
        IObservationTracker ObservationTracker { get; set; }
        ICombineObservationButton CombineObservationButton { get; set; }
    }

    public interface ICombineObservationButton
    {
        System.Threading.Tasks.Task<DorneBex.Mvvm.IScreenChangeMessage> ShowDialog();
        System.Threading.Tasks.Task<DorneBex.Mvvm.IScreenChangeMessage> ShowDialog(System.Collections.Generic.IList<Map.PlotPosition> plots, Harvest.TraitCollectionTime collectionTime);

        bool HasCustomTraits { get; }
        bool HasPreHarvestTraits { get; }
        bool HasPostHarvestTraits { get; }
    }

    public interface IObservationTracker : System.IDisposable
    {
        System.Collections.Generic.IList<Map.PlotPosition> PopPostHarvestPositions();
        System.Collections.Generic.IList<Map.PlotPosition> GetPreHarvestPositions();
        void Cleanup();
        void Reset();
    }

    public enum TraitCollectionTime
    {
        /// <summary>
        /// None, PrePlot and PostPlot share their values with Both, PreHarvest and PostHarvest, so
        /// a switch can list only one name of each pair, and turning a value into text gives just
        /// one name of its pair.
        /// </summary>
        Both = 0,
        PreHarvest = 1,
        PostHarvest = 2,
        // The program's names for the same times.
        None = Both,
        PrePlot = PreHarvest,
        PostPlot = PostHarvest,
    }

    /// <summary>
    /// Match on the text, which for Spatial and CombineObs differs from the constant's name.
    /// </summary>
    public static class ReservedHarvestButtonNames
    {
        public const string Quad = "Quad";
        public const string Diagnostics = "Diagnostics";
        public const string Graph = "Graph";
        public const string Spatial = "Plot";
        public const string List = "List";
        public const string Relocate = "Relocate";
        public const string TenKey = "TenKey";
        public const string CombineObs = "Observations";
    }

    public interface IHarvestSetupViewProvider
    {
        event System.EventHandler ValidityChanged;

        bool IsValid { get; }

        object View { get; }

        System.Threading.Tasks.Task<object> BuildView();

        string Caption { get; }

        System.Collections.Generic.IReadOnlyList<Setup.IconButtonViewModel> Buttons { get; }

        System.Threading.Tasks.Task OnMoveNext(HarvestSetupAction args);

        void OnMovePrevious(HarvestSetupAction args);

        bool CanGoBack();
    }
}
