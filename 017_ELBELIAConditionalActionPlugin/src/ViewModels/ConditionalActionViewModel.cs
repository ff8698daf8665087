using GalaSoft.MvvmLight;

namespace ELBELIA.ConditionalActionPlugin.ViewModels
{
    /// <summary>
    /// The view model for a conditional action, which exists within a <see cref="ConditionalActionPluginViewModel"/>.
    /// </summary>
    /// <seealso cref="GalaSoft.MvvmLight.ViewModelBase" />
    public class ConditionalActionViewModel : ViewModelBase
    {
        private ConditionalActionStatement _conditionalActionStatement;
        private bool _isSelected;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConditionalActionViewModel"/> class
        /// </summary>
        /// <param name="conditionalActionStatement">The conditional action statement.</param>
        public ConditionalActionViewModel(ConditionalActionStatement conditionalActionStatement)
        {
            _conditionalActionStatement = conditionalActionStatement;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this is selected.
        /// </summary>
        /// <value>
        /// <c>true</c> if selected; otherwise, <c>false</c>.
        /// </value>
        public bool IsSelected
        {
            get => _isSelected;
            set => Set(ref _isSelected, value);
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name => _conditionalActionStatement.Name;

        /// <summary>
        /// Gets a value indicating whether this <see cref="ConditionalActionViewModel"/> is active.
        /// </summary>
        /// <value>
        ///   <c>true</c> if active; otherwise, <c>false</c>.
        /// </value>
        public bool IsActive => _conditionalActionStatement.IsActive;

        /// <summary>
        /// Gets or sets the statement.
        /// </summary>
        /// <value>
        /// The statement.
        /// </value>
        public ConditionalActionStatement Statement
        {
            get => _conditionalActionStatement;
            set
            {
                if (Set(ref _conditionalActionStatement, value))
                {
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Revalidates all properties in this viewmodel.
        /// </summary>
        public void Invalidate()
        {
            // Name and IsActive are read from the statement, so a new statement must raise change
            // notifications for both of them.
            RaisePropertyChanged(() => Name);
            RaisePropertyChanged(() => IsActive);
        }
    }
}
