/*
 * Backs a form shown as an overlay. OnLoad takes the FormOverlayMessage and exposes its Data. The
 * OK and Cancel commands each close the overlay by passing a FormOverlayResult with that same Data
 * to the message's RequestHide. OnLoad has to run before either command executes, because both
 * read the stored message.
 */
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace Mvvm.Overlay.ViewModels
{
    public class FormOverlayViewModel : OverlayViewModel<FormOverlayMessage>
    {
        private ICommand _cancelCommand;
        private FormOverlayData _data;
        private FormOverlayMessage _msg;
        private ICommand _okCommand;

        public FormOverlayData Data {
            get { return _data; }
            set { 
                _data = value;
                RaisePropertyChanged(() => Data);
            } 
        }

        public ICommand CancelCommand
        {
            get { return _cancelCommand ?? (_cancelCommand = new RelayCommand(Cancel, CanCancel)); }
        }

        public ICommand OkCommand
        {
            get { return _okCommand ?? (_okCommand = new RelayCommand(ClickOk, CanClickOk)); }
        }

        /// <summary>
        /// With no Data there is nothing to validate, so OK stays enabled. With no required items,
        /// All over the empty sequence also yields true.
        /// </summary>
        private bool CanClickOk()
        {
            if (Data != null)
            {
                // we can only click OK if all required formfields are entered correctly
                return Data.FormItems
                           .Where(item => item.IsRequired)
                           .All(item => item.IsValidValue);
            }

            return true;
        }

        private void ClickOk()
        {
            _msg.RequestHide(new FormOverlayResult(OverlayMessageResult.OK, Data));
        }

        /// <summary>
        /// Cancel is refused only when Data exists and its AllowCancel is false.
        /// </summary>
        private bool CanCancel()
        {
            if (Data != null)
            {
                if (!Data.AllowCancel)
                {
                    return false;
                }
            }

            return true;
        }

        private void Cancel()
        {
            _msg.RequestHide(new FormOverlayResult(OverlayMessageResult.Cancel, Data));
        }

        public override void OnLoad(FormOverlayMessage msg)
        {
            _msg = msg;
            Data = _msg.Data;
        }
    }
}
