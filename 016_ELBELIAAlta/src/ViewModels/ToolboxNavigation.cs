/*
 * Holds string keys for toolbox screens and a shared messenger token. Close sends the CloseToolbox
 * key as a GenericMessage on that token, so only recipients registered with the same Token receive
 * it.
 */
using System;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace ELBELIA.Alta.ViewModels
{
    [Obsolete]
    public static class ToolboxNavigation
    {
        /// <summary>
        /// A new GUID is made each time the program runs, and the field is public and writable, so
        /// senders and receivers must read it at the time of use rather than store a copy.
        /// </summary>
        public static string Token = Guid.NewGuid().ToString();

        public const string WaitToolbox = "WaitToolbox";
        public const string MoistureCurveWizard = "MoistureCurveWizard";
        public const string NewMapToolbox = "NewMap";
        public const string CycleToolbox = "CycleToolbox";
        public const string MapToolbox = "MapToolbox";
        public const string CloseToolbox = "CloseToolbox";
        public const string ImportToolDlg = "ImportToolDlg";
        public const string ExportToolDlg = "ExportToolDlg";
        public const string HarvestEnableToolbox = "HarvestEnable";
        public const string TestWeightCalibration = "TestWeightCalibration";
        public const string FourRowGeneratorSetup = "FourRowGeneratorSetup";

        public const string ShowAnalysis = "ShowAnalysis";

        public static void Close()
        {
            Messenger.Default.Send(new GenericMessage<string>(CloseToolbox), Token);
        }
    }
}
