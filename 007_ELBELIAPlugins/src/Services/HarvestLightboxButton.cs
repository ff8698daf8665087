/*
 * Toggles a lightbox for view type T. The first click selects the button and shows a new lightbox,
 * and a second click cancels it. Whenever the lightbox is hidden, the selection clears and the
 * optional callback receives its result.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using GalaSoft.MvvmLight;
using ELBELIA.Alta.Views;
using Mvvm.Overlay;
using Mvvm.Overlay.Lightboxes;

namespace ELBELIA.Plugins.Services
{
    public class HarvestLightboxButton<T> 
        : HarvestButton where T : IView
    {
        #region Fields

        private readonly string _name;
        private readonly Action<LightboxResult> _onHideAction;
        private LightboxMessage _message;

        #endregion Fields

        #region Constructors

        public HarvestLightboxButton([Localizable(false)]string name, int sortOrder, ButtonIcons icon, Action<LightboxResult> onHideAction = null)
        {
            _name = name;
            _onHideAction = onHideAction;
            SortOrder = sortOrder;
            // Converts between the two ButtonIcons enums by member name, so every value passed
            // needs a member of the same name in the target enum, or Enum.Parse throws.
            Icon = System.Enum.Parse<DorneBex.Wpf.ButtonIcons>(icon.ToString());
        }

        #endregion Constructors

        #region Properties

        public override bool IsExclusiveSelection { get { return true; } }

        public override bool IsHarvestScreenRequester { get { return false; } }

        public override string Name { get { return _name; } }

        #endregion Properties

        #region Methods

        protected override bool CanClick()
        {
            return true;
        }

        protected override System.Threading.Tasks.Task OnClick()
        {
            if (IsSelected)
            {
                // After Cleanup, _message is null, so the button is deselected without asking any
                // lightbox to hide.
                if (_message != null)
                {
                    _message.RequestHide(LightboxResult.Cancelled);
                }

                IsSelected = false;
            }
            else
            {
                IsSelected = true;
                _message = GetLightboxMessage();
                _message.WhenHidden(WhenLightboxIsHidden);
                LightboxMessage.ShowLightbox(_message);
            }

            return System.Threading.Tasks.Task.CompletedTask;
        }

        public override void Cleanup()
        {
            base.Cleanup();
            _message = null;
        }

        /// <summary>
        /// Derived buttons override this to supply a configured message; the base version builds a
        /// fresh LightboxMessage&lt;T&gt; on each call.
        /// </summary>
        protected virtual LightboxMessage GetLightboxMessage()
        {
            return new LightboxMessage<T>();
        }

        protected virtual void WhenLightboxIsHidden(IOverlayMessage<LightboxResult> msg)
        {
            // Selection is cleared before the callback runs, so the callback sees the button
            // already deselected.
            IsSelected = false;
            if (_onHideAction != null)
                _onHideAction(msg.Result);
        }

        #endregion Methods
    }
}
