/*
 * Collects string keys that name application events, one member per event. Most are compile-time
 * constants, so their values are copied into any assembly that uses them, and changing one means
 * rebuilding that code; RangeRowDataResponse alone is created at type initialization and differs
 * on each run. Several values do not match their member names, so anything matching on the string
 * sees the value shown here, not the name.
 */
using System;
using GalaSoft.MvvmLight.Messaging;

namespace ELBELIA.Alta.Messaging
{
    public static class Notifications
    {
        public const string CloseFloatingButton = "CloseFloatingButton";
        public const string
            DisconnectDevice = "DisconnectDevice"; //Sent to the messaging engine when a device should be physically disconnected

        public const string ResetTraitFocus = "ResetTraitFocus"; //Reset trait focus issue  
        public const string
            InvalidateLicense = "InvalidateLicense"; //Sent to the messaging engine when a license should be invalidated

        public const string RefreshLoadedPlugins = "RefreshLoadedPlugins";
        public const string EnterPressed = "EnterPressed"; //When the enter key is pressed
        /// <summary>
        /// TraitRequest and TraitResponse carry "TraitsRequest" and "TraitSelectedResponse", not
        /// their member names.
        /// </summary>
        public const string TraitRequest = "TraitsRequest";
        public const string TraitResponse = "TraitSelectedResponse";
        public const string MoistureCurveCopy = "MoistureCurveCopy";
        public const string IsTraitEdit = "TraitEdit";
        public const string EditMoistureCurve = "EditMoistureCurve";
        /// <summary>
        /// The value is "StopNavigation", while NavigatingBack below keeps its own name as its
        /// value.
        /// </summary>
        public const string StopNavigatingBack = "StopNavigation";
        public const string NavigatingBack = "NavigatingBack";
        /// <summary>
        /// The value is "MaxTrait", unrelated in spelling to SendTraits; search by value when
        /// tracing who sends or handles it.
        /// </summary>
        public const string SendTraits = "MaxTrait";
        /// <summary>
        /// The value starts lowercase and spells LightBox differently from the member name.
        /// </summary>
        public const string ResetLocationLightbox = "resetLocationLightBox";
        public const string RefreshGraphSuggested = "RefreshGraph";
        public const string StartHarvest = "StartHarvest";
        public const string ToggleQuadSidebarVisibility = "ToggleQuadSidebarVisibility";
        public const string HarvestSetupData = "HarvestSetupData";
        public const string SelectedPlotResponse = "SelectedPlotResponse";
        public const string CountdownStarted = "CountdownStarted";
        public const string PerformCycle = "PerformCycle";
        public const string MoistureCurveResponse = "MoistureCurveResponse";
        /// <summary>
        /// Reset carries "ResetHarvestSetup", so the stored string is more specific than the member
        /// name.
        /// </summary>
        public const string Reset = "ResetHarvestSetup";
        public const string TwinEnabledResponse = "TwinEnabledResponse";
        public const string TraitsSelected = "TraitsSelected";
        public const string TraitInfo = "TraitInfo";
        public const string TraitInfoForCopy = "TraitInfoForCopy";
        public const string CountdownCycleData = "CountdownCycleData";
        public const string HideFloatingButton = "HideFloatingButton";
        public const string ShowFloatingButton = "ShowFloatingButton";
        public const string GraphDisplayIdResponse = "GraphDisplayIdResponse";
        public const string InvalidateGridMap = "InvalidateGridMap";
        public const string ZoomInButton = "ZoomInButton";
        public const string ZoomOutButton = "ZoomOutButton";
        /// <summary>
        /// Shares its name with the TraitInputValidation message class; inside Notifications the
        /// bare name resolves to this constant.
        /// </summary>
        public const string TraitInputValidation = "TraitInputValidation";
        public const string TraitTemplateSet = "TraitTemplateSet";
        public const string SlideOutTraitPanel = "SlideOutTraitPanel";
        public const string SlideInTraitPanel = "SlideInTraitPanel";
        /// <summary>
        /// The value is "InHarvest", so searching for the member name as a string finds nothing.
        /// </summary>
        public const string TraitListNotifyInHarvest = "InHarvest";
        public const string ItemAdded = "ItemAdded";
        public const string NotifyShutdown = "NotifyShutdown";
        public const string ConfirmShutdown = "ConfirmShutdown";
        public const string ImportFile = "ImportFile";
        public const string ExportFile = "ExportFile";
        /// <summary>
        /// Static readonly rather than const: a new GUID string each start, so it cannot serve as a
        /// switch case or attribute argument, and it matches nothing saved from earlier runs.
        /// </summary>
        public static readonly string RangeRowDataResponse = Guid.NewGuid().ToString();
        public const string RangeHasError = "RangeHasError";
        public const string RangeWithoutError = "RangeWithoutError";
        public const string RowHasError = "RowHasError";
        public const string RowWithoutError = "RowWithoutError";
        public const string RefreshMoistureCurves = "RefreshMoistureCurves";
        public const string FourRowGenerationComplete = "FourRowGenerationComplete";
        public const string ShowMapsList = "ShowMapsList";
        public const string LoadListViewColumns = "LoadListViewColumns";
        public const string HarvestSetupSelect = "HarvestSetupSelect";
        public const string OverlayEnterPressed = "OverlayEnter";
    }
}
