/*
 * Asks some recipient on the default messenger to show an open-file dialog, using the filter, path
 * checks and multiselect options set here. The recipient hands the outcome back through
 * NotifyResult, which raises Result, so subscribe before calling Show.
 */
using System;
using GalaSoft.MvvmLight.Messaging;

namespace ELBELIA.PluginManager.Messaging
{
    public class OpenFileDialogResult
    {
        public string FileName { get; set; }
        public string[] FileNames { get; set; }
        /// <summary>
        /// Nullable, so a result can also carry no decision at all.
        /// </summary>
        public bool? Result { get; set; }
    }

    public class OpenFileDialogMsg
    {
        /// <summary>
        /// Behaves the same as Send.
        /// </summary>
        public void Show()
        {
            Send();
        }

        public void Send()
        {
            Messenger.Default.Send(this);
        }

        public string Filter { get; set; }
        public bool CheckPathExists { get; set; }
        public bool CheckFileExists { get; set; }
        public bool Multiselect { get; set; }

        public string InitialDirectory { get; set; }

        public event EventHandler<OpenFileDialogResult> Result;
        public void NotifyResult(OpenFileDialogResult result)
        {
            // With no subscriber attached, the result is dropped.
            if (Result != null)
                Result(this, result);
        }
    }
}
