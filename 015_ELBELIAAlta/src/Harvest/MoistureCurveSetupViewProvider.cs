/*
 * A harvest setup page for choosing a moisture curve from the given configurable. BuildView makes
 * the selector and its list view model; a selection change raises validity changed, and the page
 * is valid once the selected curve has a non-empty name.
 */
using System;
using ELBELIA.Alta.Messaging;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Devices;

namespace ELBELIA.Alta.Harvest
{
    public class MoistureCurveSetupViewProvider : HarvestSetupViewProvider
    {
        private readonly IMoistureCurveConfigurable _moistureCurveConfigurable;
        private readonly bool _isLeft;

        private Views.HarvestSetup.MoistureCurveSelector _view;
        private MoistureCurveListViewModel _vm;
        private readonly string _title;

        public MoistureCurveSetupViewProvider(IMoistureCurveConfigurable moistureCurveConfigurable, bool isLeft, string title = null)
        {
            _moistureCurveConfigurable = moistureCurveConfigurable;
            _isLeft = isLeft;
            _title = title;
        }

        public override string Caption
        {
            get
            {
                if (!string.IsNullOrEmpty(_title))
                {
                    return _title;
                }

                // With no title given, the caption is formatted with nothing for the left side and
                // Resource.Right_Space for the right.
                return string.Format(Resource.SelectMoistureCurveCaptionFormat, _isLeft ? string.Empty : Resource.Right_Space);
            }
        }

        public override bool IsValid => !string.IsNullOrEmpty(MoistureCurveName);

        public string MoistureCurveName
        {
            get
            {
                // Before BuildView, or with nothing selected, this gives an empty string, so
                // IsValid stays false.
                if (this._vm?.SelectedItem != null)
                {
                    return this._vm.SelectedItem.Name;
                }

                return "";
            }
        }

        protected override object BuildView()
        {
            // Each call replaces the view and the view model, so an earlier selection is lost.
            _view = new Views.HarvestSetup.MoistureCurveSelector();
            _vm = new MoistureCurveListViewModel(_moistureCurveConfigurable);

            _view.DataContext = _vm;
            _vm.PropertyChanged += WhenViewModelPropertyChanges;

            return _view;
        }

        private void WhenViewModelPropertyChanges(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if ("SelectedItem".Equals(e.PropertyName))
            {
                RaiseValidityChanged();
            }
        }
    }
}
