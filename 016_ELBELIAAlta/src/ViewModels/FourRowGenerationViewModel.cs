/*
 * Builds the plot and lookup records of a newly created four-row map on a background task while a
 * cancellable progress overlay is shown. GeneratePlotRecordsAsync opens the map's .hmf file under
 * the maps data root and passes it to GeneratePlotRecords. It then calls OnGenerationComplete and
 * hides the overlay. The CancelRequested flag on the setup object links these steps: the cancel
 * confirmation or any exception sets it, the generation loop polls it, and OnGenerationComplete
 * deletes the map when it is set.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Messaging;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage.Map;
using Mvvm.Overlay;
using Mvvm.Overlay.Notification;

namespace ELBELIA.Alta.ViewModels
{
    public static class FourRowGenerationViewModel
    {
        public static async Task GeneratePlotRecordsAsync(FourRowSetup fourRowSetup)
        {
            IMapFactory mapFactory = fourRowSetup.Factory;
            var mapInfo = fourRowSetup.MapInfo;
            // The overlay's cancel command only asks for confirmation. Choosing Yes sets
            // CancelRequested, which the background loop checks before each plot, so generation
            // stops at the next plot rather than at once.
            ProgressOverlayMessage msg = new ProgressOverlayMessage(Resource.FourRowGenerationViewModel_FourRowGenerationViewModel_Generating_plot_records___,false) { CancelCommand = new StrongRelayCommand(() =>
            {
                fourRowSetup.Logger.Warn("User request cancel four row map generation");
                UserNotification.SendWarning(Resource.FirmwareUpdatingViewModel_OnCancel_Are_you_sure_you_want_to_stop_this_map_creation_, Resource.FirmwareUpdatingViewModel_OnCancel_Confirm_Cancel,
                    UserNotificationAction.ForAction(() =>
                    {
                        fourRowSetup.CancelRequested = true;

                    }, Resource.Yes_Button_Text),
                    UserNotificationAction.NoOp(Resource.No_Button_Text));

            })
            };
            msg.Send();
            // Storage work runs off the calling thread. An exception is logged and turned into a
            // cancel request, so OnGenerationComplete removes the partly written map.
            await Task.Run(() =>
            {
                try
                {
                    var mapStorage = mapFactory.OpenMap(Path.Combine(Locations.MapsDataRoot, mapInfo.Name, mapInfo.Name + ".hmf"));
                    GeneratePlotRecords(fourRowSetup, mapStorage, msg);
                    mapStorage.Dispose();
                }
                catch (Exception e)
                {
                    fourRowSetup.Logger.Error(e.Message, e);
                    fourRowSetup.CancelRequested = true;
                }
            });
            OnGenerationComplete(fourRowSetup);
            msg.RequestHide();

        }

        private static void OnGenerationComplete(FourRowSetup setup)
        {
            var map = setup.MapInfo;
            var systemStorage = setup.SystemStorage;
            var logger = setup.Logger;
            // A cancelled or failed run deletes both the .hmf file and the map's entry in system
            // storage. A failure while deleting is only logged, and the cancellation warning is
            // still shown.
            if (setup.CancelRequested)
            {
                try
                {
                    File.Delete(Path.Combine(Locations.MapsDataRoot, map.Name, map.Name + ".hmf"));
                    systemStorage.DeleteMap(map.Name);
                }
                catch (Exception e)
                {
                    logger.Error("Unable to delete canceled four row map generation.", e);
                }
                UserNotification.SendWarning(Resource.Four_row_generation_cancelled, Resource.FourRowGenerationViewModel_ConfirmCancel_Cancelling___);
            }
            logger.Debug("FINISHED 4-row generation");
        }


        // Generate the plot records as if it were a light box with 4 rows instead of one.
        private static void GeneratePlotRecords(FourRowSetup setup, IMapStorage mapStorage, ProgressOverlayMessage msg)
        {

            var mapInfo = setup.MapInfo;
            // create a new converter to convert between the two map types
            var converter = new PhysicalToDisplayConverter(mapInfo);

            int currentStep = 0;
            // There is one step per plot position; for example, 10 ranges deep and 8 rows wide
            // gives 80 steps.
            int totalSteps = mapInfo.MapSize.RangesDeep * mapInfo.MapSize.RowsWide;

            // All saves go into one transaction. On cancel, the loops exit early and the records
            // written so far are still committed, and OnGenerationComplete then deletes the file.
            mapStorage.BeginTransaction();
            for (int r = 1; r <= mapInfo.MapSize.RangesDeep; r++)
            {
                for (int row = 1; row <= mapInfo.MapSize.RowsWide; row++)
                {
                    if (setup.CancelRequested)
                    {
                        // This break only leaves the row loop; the check after the row loop ends
                        // the range loop as well.
                        break;
                    }

                    // display coordinates.
                    var displayPosition = converter.CalculateDisplayPosition(new PlotPosition(r, row));

                    // even rows are imaginary, odd rows are real plots.
                    if (row % 2 == 0)
                    {
                        // imaginary
                        // create a plot record as inactive
                        IPlot plotRecord = new Plot(r, row) { Status = PlotStatus.Inactive };
                        mapStorage.SavePlot(plotRecord);
                        // Even rows get an inactive plot record and a lookup key with an x suffix,
                        // so display range 3 and row 4 give "3,4x". Odd rows get only the lookup
                        // key, without the suffix.
                        string range = String.Format(CultureInfo.InvariantCulture, "{0},{1}{2}", displayPosition.Range, displayPosition.Row, "x");
                        // create a lookup record so we can tell which plot is using it
                        mapStorage.SaveIdentifierData(range, new IdentifierDataKey("RangeRow", new PlotKey(r, row)));
                    }
                    else
                    {
                        // real plot.
                        string range = String.Format(CultureInfo.InvariantCulture, "{0},{1}", displayPosition.Range, displayPosition.Row);
                        // create a lookup record so we can tell which plot is using it
                        mapStorage.SaveIdentifierData(range, new IdentifierDataKey("RangeRow", new PlotKey(r, row)));
                    }
                    currentStep++;
                    // Adding 0.0 forces floating division, so with 80 steps, step 20 gives 20 / 80
                    // * 100 = 25. Integer division would report 0 until the final step.
                    var percent = (int)(((currentStep + 0.0) / totalSteps) * 100); 
                    msg.Progress = percent;
                }

                if (setup.CancelRequested)
                {
                    break;
                }
            }
            mapStorage.CommitTransaction();
        }
    }
}
