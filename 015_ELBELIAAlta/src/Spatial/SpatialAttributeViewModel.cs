/*
 * Presents one spatial attribute to the view, exposing its name, display name and type from a
 * wrapped SpatialAttribute and tracking whether it is selected. A select command either forwards
 * the request to subscribers of RequestSelect or, when there are none, toggles the selection
 * itself.
 */
using System;
using System.Linq.Expressions;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using JS.Common.Logging;

namespace ELBELIA.Alta.Spatial
{
    public class SpatialAttributeViewModel : ViewModelBase
    {
        /// <summary>
        /// Wraps the raw object and classifies it the way SpatialAttribute does; the other
        /// constructor reuses an existing wrapper as it is.
        /// </summary>
        public SpatialAttributeViewModel( object attribute )
        {
            _spatialAttribute = new SpatialAttribute( attribute );
        }

        public SpatialAttributeViewModel( SpatialAttribute attribute )
        {
            _spatialAttribute = attribute;
        }


        /// <summary>
        /// Gets or sets the attribute.
        /// </summary>
        /// <value>
        /// The attribute.
        /// </value>
        public object Attribute
        {
            get
            {
                return _spatialAttribute.Attribute;
            }
            protected set
            {
                // Replaces the whole wrapper, so Name, DisplayName and SpatialAttributeType follow
                // the new object.
                _spatialAttribute = new SpatialAttribute( value );
            }
        }

        public string DisplayName
        {
            get { return _spatialAttribute.DisplayName; }
        }

        private bool _isSelected;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged( () => IsSelected );
            }
        }

        public string Name
        {
            get { return _spatialAttribute.Name; }
        }

        private ICommand _selectItemCommand;

        public ICommand SelectItemCommand
        {
            // Created once on first read and reused for later bindings.
            get { return _selectItemCommand ?? ( _selectItemCommand = new RelayCommand( SelectItem ) ); }
        }

        public event EventHandler RequestSelect;

        private void SelectItem()
        {
            // With a subscriber, the handler decides the selection and IsSelected is left alone;
            // without one, each execution flips IsSelected, for example from false to true and
            // back on the next run.
            if ( RequestSelect != null )
            {
                RequestSelect( this, EventArgs.Empty );
            }
            else
            {
                IsSelected = !IsSelected;
            }            
        }
        
        /// <summary>
        /// Gets the type of the spatial attribute.
        /// </summary>
        /// <value>
        /// The type of the spatial attribute.
        /// </value>
        public SpatialAttributeType SpatialAttributeType { get { return _spatialAttribute.SpatialAttributeType; } }

        private SpatialAttribute _spatialAttribute;

        /// <summary>
        /// Gets the spatial attribute.
        /// </summary>
        /// <value>
        /// The spatial attribute.
        /// </value>
        public SpatialAttribute SpatialAttribute { get { return _spatialAttribute; } }
    }
}
