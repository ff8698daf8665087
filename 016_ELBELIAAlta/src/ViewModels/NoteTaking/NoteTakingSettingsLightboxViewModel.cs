/*
 * Drives the note-taking settings lightbox. It shows the plot and identifier values carried in by
 * its message, switches the collection order between plot-first and trait-first, toggles
 * visibility of the second and third identifiers, and sets how many traits appear per page.
 * Collection order and visibility are not held here; they are read and written through the
 * note-taking navigator and the identifier context. The traits-per-page value is saved to cached
 * map storage under the same setting name the note-taking screen reacts to. Each load recounts the
 * stored identifiers and switches off visibility for the second and third identifiers when that
 * many do not exist.
 */
using System;
using AsyncAwaitBestPractices;
using System.Globalization;
using System.Linq.Expressions;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Map;
using Mvvm.Overlay.Lightboxes;
using ELBELIA.Alta.NoteTaking;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Messaging;
using ELBELIA.Devices;

namespace ELBELIA.Alta.ViewModels.NoteTaking
{
    public class NoteTakingSettingsLightboxViewModel : LightboxViewModel<NoteTakingSettingsLightboxViewModel.NoteTakingSettingsMessage>
    {
        /// <summary>
        /// The collection-order handler attached here keeps both order flags current when the order
        /// changes from elsewhere.
        /// </summary>
        public NoteTakingSettingsLightboxViewModel(IIdentifierContext identifierContext, IMapStorageAccess mapStorageAccess, INoteTakingNavigator noteTakingNavigator)
        {
            if (identifierContext == null)
            {
                throw new ArgumentNullException("identifierContext");
            }
            if (mapStorageAccess == null)
            {
                throw new ArgumentNullException("mapStorageAccess");
            }
            if (noteTakingNavigator == null)
            {
                throw new ArgumentNullException("noteTakingNavigator");                
            }
            _identifierContext = identifierContext;
            _mapStorageAccess = mapStorageAccess;
            _noteTakingNavigator = noteTakingNavigator;
            _noteTakingNavigator.CollectionOrderChanged += OnCollectionOrderChanged;
            _traitsPerPage = GetTraitsPerPage(_mapStorageAccess.CachedStorage.AsMapStorage());
        }

     

        /// <summary>
        /// Static, and the note-taking screen calls it too. It returns the stored value converted
        /// with Convert.ToInt32, or 5 when no such setting exists.
        /// </summary>
        public static int GetTraitsPerPage(IMapSettingStore storage)
        {
            if (storage.HasSetting(TraitsPerPageSettingName))
            {
                return storage.GetSetting<int>(TraitsPerPageSettingName, Convert.ToInt32);
            }
            return 5;
        }
        /// <summary>
        /// _idCount is only set in OnLightboxLoad, so both flags are false until the lightbox has
        /// loaded. With two identifiers stored, HasAtLeast2Ids is true and HasAtLeast3Ids is false.
        /// </summary>
        public bool HasAtLeast2Ids
        {
            get { return _idCount > 1; }
        }
        public bool HasAtLeast3Ids
        {
            get { return _idCount > 2; }
        }


        public string Header
        {
            get { return _header; }
            set
            {
                _header = value;
                RaisePropertyChanged("Header");
            }
        }
        public string ID1Value
        {
            get { return _id1Value; }
            set
            {
                _id1Value = value;
                RaisePropertyChanged("ID1Value");
            }
        }
        public string ID2Value
        {
            get { return _id2Value; }
            set
            {
                _id2Value = value;
                RaisePropertyChanged("ID2Value");
            }
        }
        public string ID3Value
        {
            get { return _id3Value; }
            set
            {
                _id3Value = value;
                RaisePropertyChanged("ID3Value");
            }
        }
        public bool IsPlotFirst
        {
            // Plot-first means CollectorPiece order; any other order reads as trait-first.
            get { return _noteTakingNavigator.NoteTakingCollectionOrder == NoteTakingCollectionOrder.CollectorPiece; }
            // The change is started without awaiting and no notice is raised here; the bindings
            // update when OnCollectionOrderChanged fires.
            set { _noteTakingNavigator.ChangeCollectionOrder(value ? NoteTakingCollectionOrder.CollectorPiece : NoteTakingCollectionOrder.CollectorSpan).SafeFireAndForget(); }
        }
        public bool IsTraitFirst
        {
            // The mirror of IsPlotFirst, so two option controls can bind to one underlying order.
            get { return !IsPlotFirst; }
            set { IsPlotFirst = !value; }
        }
        public bool ShowId2
        {
            get { return _identifierContext.Id2Visible; }
            set
            {
                _identifierContext.ChangeId2Visibility(value);
                RaisePropertyChanged("ShowId2");
            }
        }
        public bool ShowId3
        {
            get { return _identifierContext.Id3Visible; }
            set
            {
                _identifierContext.ChangeId3Visibility(value);
                RaisePropertyChanged("ShowId3");
            }
        }

        public int TraitsPerPage
        {
            get
            {
                return _traitsPerPage;
            }
            set
            {
                // Values are clamped to 1–10 before storing, so 0 becomes 1 and 12 becomes 10. Set
                // returns true only when the clamped value differs from the current one, so
                // storage is written only on a real change, as invariant-culture text.
                if (value < 1)
                {
                    value = 1;
                }
                if (value > 10)
                {
                    value = 10;
                }

                if(Set(ref _traitsPerPage, value))
                {
                    _mapStorageAccess.CachedStorage.AsMapStorage().SaveSetting(TraitsPerPageSettingName, value.ToString(CultureInfo.InvariantCulture));
                }
                
            }
        }

        protected override void OnLightboxLoad(NoteTakingSettingsMessage msg)
        {
            ID1Value = msg.Id1Value;
            ID2Value = msg.Id2Value;
            ID3Value = msg.Id3Value;
            // The header is replaced only when the message carries a plot; otherwise it keeps its
            // previous text.
            var plot = msg.PlotPosition;
            if (plot != null)
            {
                Header = plot.ToString();
            }
            RaisePropertyChanged(() => IsPlotFirst);
            RaisePropertyChanged(() => IsTraitFirst);
            // The identifier count is read fresh on every load. With a single identifier, ShowId2
            // and ShowId3 are both switched off in the shared context, which every other view
            // model reading that context also sees.
            _idCount = _mapStorageAccess.CachedStorage.AsMapStorage().GetAllIdentifiers().Count;
            RaisePropertyChanged(() => HasAtLeast2Ids);
            RaisePropertyChanged(() => HasAtLeast3Ids);
            if (!HasAtLeast2Ids)
            {
                ShowId2 = false;
            }
            if (!HasAtLeast3Ids)
            {
                ShowId3 = false;
            }
        }

        private void OnCollectionOrderChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(() => IsPlotFirst);
            RaisePropertyChanged(() => IsTraitFirst);
        }

        /// <summary>
        /// Read-only payload that carries the plot and its three identifier values into the
        /// lightbox. Its type argument ties it to the settings lightbox view.
        /// </summary>
        public class NoteTakingSettingsMessage : LightboxMessage<NoteTakingSettingsLightbox>
        {
            public NoteTakingSettingsMessage(PlotPosition plotPosition, string id1Value, string id2Value, string id3Value)
            {
                _plotPosition = plotPosition;
                _id1Value = id1Value;
                _id2Value = id2Value;
                _id3Value = id3Value;
            }
            public PlotPosition PlotPosition
            {
                get { return _plotPosition; }
            }
            public string Id2Value
            {
                get { return _id2Value; }
            }
            public string Id1Value
            {
                get { return _id1Value; }
            }
            public string Id3Value
            {
                get { return _id3Value; }
            }

            private readonly string _id1Value;
            private readonly string _id2Value;
            private readonly string _id3Value;
            private readonly PlotPosition _plotPosition;
        }

        /// <summary>
        /// Setting key used for both reading and saving here, and matched by the note-taking
        /// screen's setting-changed handler.
        /// </summary>
        public const string TraitsPerPageSettingName = "TraitsPerPage";
        private readonly IIdentifierContext _identifierContext;
        private readonly IMapStorageAccess _mapStorageAccess;
        private readonly INoteTakingNavigator _noteTakingNavigator;
        private string _header;
        private string _id1Value;
        private string _id2Value;
        private string _id3Value;
        private int _idCount;
        private int _traitsPerPage;
    }
}
