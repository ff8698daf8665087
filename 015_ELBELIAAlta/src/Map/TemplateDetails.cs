using ELBELIA.Alta.Exceptions;

namespace ELBELIA.Alta.Map
{
    /// <summary>
    /// Container class TemplateXTrait join records.
    /// </summary>
    public class TemplateDetails
    {
        private int _sortOrder;
        private int _templateId;
        private int _traitId;
        /// <summary> Gets or sets the index at which the <see cref="Trait"/> is stored on the
        /// GEMSTAR sensor placement. </summary>
        /// <value> The sensor placement index in GEMSTAR. </value>
        /// <exception cref="TemplateException">Thrown when assigned a negative value.</exception>
        public int SortOrder
        {
            get { return _sortOrder; }
            set
            {
                if ( value < 0 )
                {
                    throw new TemplateException( Properties.Resource.NegativeNumberError );
                }

                _sortOrder = value;
            }
        }

        /// <summary>
        /// Gets or sets the template identifier.
        /// </summary>
        /// <value>The template identifier.</value>
        /// <exception cref="TemplateException">Thrown when assigned a negative value.</exception>
        public int TemplateId
        {
            get { return _templateId; }
            set
            {
                if ( value < 0 )
                {
                    throw new TemplateException( Properties.Resource.NegativeNumberError );
                }

                _templateId = value;
            }
        }

        /// <summary>
        /// Gets or sets the trait identifier.
        /// </summary>
        /// <value>The trait identifier.</value>
        /// <exception cref="TemplateException">Thrown when assigned a value less than or equal to 0</exception>
        public int TraitId
        {
            get { return _traitId; }
            set
            {
                // Zero is rejected for TraitId, but the template ID and sort order allow zero.
                if ( value <= 0 )
                {
                    throw new TemplateException( Properties.Resource.ZeroOrNegativeNumberError );
                }
                _traitId = value;
            }
        }
    }
}
