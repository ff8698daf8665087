using System.ComponentModel;
using System.Linq.Expressions;
using GalaSoft.MvvmLight;
using ELBELIA.Alta.Setup;

namespace ELBELIA.Plugins.Services
{
	/// <summary>
	/// A main menu entry whose sort order and sub-text raise change notifications so the menu
	/// updates when they change.
	/// </summary>
	public class MainMenuButton : IconButtonViewModel
    {
        #region Fields

        private readonly string _name;
        private int _sortOrder;
        private string _subText;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// The name is fixed at construction and marked not localizable, so it can serve as a key
        /// rather than display text.
        /// </summary>
        public MainMenuButton([Localizable(false)]string name)
        {
            _name = name;
        }

        #endregion Constructors

        #region Properties

        public int SortOrder
        {
            get { return _sortOrder; }
            set
            {
                _sortOrder = value;
                RaisePropertyChanged(() => SortOrder);
            }
        }

        public string Name { get { return _name; } }

        public string SubText
        {
            get { return _subText; }
            set
            {
                _subText = value;
                RaisePropertyChanged(() => SubText);
            }
        }

        #endregion Properties

    }
}
