using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ELBELIA.Alta.Exceptions;

namespace ELBELIA.Alta.Map
{
    /// <summary> Container class for the GEMS data template. Templates define the format of the data that will
    /// be collected and stored into the database.</summary>
    [Serializable]
    public class Template
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Template"/> class.
        /// </summary>
        /// <param name="name">The template name.</param>
        /// <exception cref="TemplateException">name Resource.NameLengthError</exception>
        public Template( [Localizable(false)] string name )
        {
            // Name has no null check, so a null name throws NullReferenceException instead of
            // TemplateException.
            Name = name;
            CustomTraits = new List<Trait>();
            DataSources = new Dictionary<Trait, IList<Trait>>();
        }

        /// <summary> Gets the complete list of traits in this <see cref="Template"/>. </summary>
        /// <value> A list of <see cref="Trait"/>s. </value>
        public IList<Trait> AllTraits
        {
            get
            {
                List<Trait> traits = new List<Trait>();

                // The order of the result is each data source key followed by its linked traits,
                // then the pre-plot traits, then the post-plot traits. Distinct keeps the first
                // trait with each name, so later duplicates are dropped.
                foreach ( KeyValuePair<Trait, IList<Trait>> pullList in DataSources )
                {
                    traits.Add( pullList.Key );
                    traits.AddRange( pullList.Value );
                }

                traits.AddRange( PrePlotTraits );
                traits.AddRange( PostPlotTraits );
                // This comparer matches names exactly and case-sensitively. Trait.NameComparer
                // ignores case, so the two can disagree on duplicates.
                return traits.Distinct( new TraitNameEqualityComparer() ).ToList();
            }
        }

        /// <summary> Gets the list of <see cref="Trait"/>s that should be considered custom. They should
        /// not be collected by the sensors but required by the data template. </summary>
        /// <value> A list of <see cref="Trait"/>s. </value>
        public IList<Trait> CustomTraits { get; private set; }

        /// <summary> Gets the <see cref="Trait"/>s collected by the sensors. The
        /// key is the <see cref="Trait"/> and the value is the list of <see cref="Trait"/>s
        /// associated with it. </summary>
        /// <value> Dictionary of the sample <see cref="Trait"/>s.
        /// </value>
        public Dictionary<Trait, IList<Trait>> DataSources { get; private set; }

        /// <summary>The program's name for <see cref="DataSources"/>.</summary>
        public Dictionary<Trait, IList<Trait>> DataSourcesAndDependencies => DataSources;

        /// <summary>
        /// Gets or sets the template description.
        /// </summary>
        /// <value>The description.</value>
        /// <exception cref="TemplateException">Thrown when assigned a value longer than Resource.DescriptionLengthError.Length</exception>
        public string Description {
            get { return _description; }
            set
            {
                // Null is accepted. The limit is 200 characters inclusive.
                if (value != null && value.Length > MaximumDescriptionLength)
                {
                    throw new TemplateException(Properties.Resource.DescriptionLengthError);
                }
                _description = value;
            }
        }

        /// <summary> Determines whether this <see cref="Template"/> has moisture. </summary>
        /// <value> True if this <see cref="Template"/> has moisture, false if not. </value>
        public bool HasMoisture
        {
            get
            {
                // The match is exact and case-sensitive on the trait name, and only the data
                // source keys are searched, not the linked traits or custom traits.
                return DataSources.Keys.Any( t => t.Name == "Moisture" );
            }
        }

        /// <summary> Determines whether this <see cref="Template"/> has test weights. </summary>
        /// <value> True if this <see cref="Template"/> has test weights, false if not. </value>
        public bool HasTestWeight
        {
            get
            {
                return DataSources.Keys.Any( t => t.Name == "TestWeight" );
            }
        }

        /// <summary> Determines whether this <see cref="Template"/> has weight collection. </summary>
        /// <value> True if this <see cref="Template"/> has weight collection, false if not. </value>
        public bool HasWeight
        {
            get
            {
                return DataSources.Keys.Any( t => t.Name == "Weight" );
            }
        }

        /// <summary>
        /// Gets the name of the template. It is the primary identifier of the template.
        /// </summary>
        /// <exception cref="TemplateException">Thrown when assigned a name length of zero.</exception>
        /// <exception cref="TemplateException">Thrown when assigned a name length greater than Resource.NameLengthError.Length</exception>
        /// <value> The name of the map. </value>
        public string Name
        {
            get { return _name; }
            private set
            {
                if ( value.Length > MaximumStringLength || value.Length == 0 )
                {
                    throw new TemplateException(Properties.Resource.NameLengthError);
                }
                _name = value;
            }
        }

        /// <summary> Gets the list of <see cref="Trait"/>s that are collected AFTER the plot. </summary>
        /// <value> A list of <see cref="Trait"/>s. </value>
        public IList<Trait> PostPlotTraits
        {
            get
            {
                // Each read builds a new list, so adding to the result does not change the
                // template. Traits must be added through CustomTraits.
                return CustomTraits.Where( t => t.CollectPostPlot ).ToList();
            }
        }

        /// <summary> Gets the list of <see cref="Trait"/>s that are collected BEFORE the plot. </summary>
        /// <value> A list of <see cref="Trait"/>s. </value>
        public IList<Trait> PrePlotTraits
        {
            get
            {
                return CustomTraits.Where( t => !t.CollectPostPlot ).ToList();
            }
        }

        public bool Equals(Template other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Equality and hashing use only the name. Two templates with different traits but the
            // same name compare equal.
            return Equals(other._name, _name);
        }

        public override bool Equals(object obj)
        {
            // If parameter is null return false.
            if (obj == null)
            {
                return false;
            }

            // If parameter can be cast as Template compare the two
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact type is compared, so subclasses never equal a Template.
            if (obj.GetType() != typeof(Template))
            {
                return false;
            }

            return Equals((Template)obj);
        }

        public override int GetHashCode()
        {
            return Name == null ? 0 : Name.GetHashCode();
        }

        /// <summary> Equality check for two <see cref="Template"/> objects. </summary>
        /// <param name="left">  The left side of the == operator. </param>
        /// <param name="right"> The right side of the == operator. </param>
        /// <returns> The result of the operator. </returns>
        public static bool operator ==(Template left, Template right)
        {
            return Equals(left, right);
        }

        /// <summary> Non-equality check for two <see cref="Template"/> objects. </summary>
        /// <param name="left">  The left side of the != operator. </param>
        /// <param name="right"> The right side of the != operator. </param>
        /// <returns> The result of the operator. </returns>
        public static bool operator !=(Template left, Template right)
        {
            return !Equals(left, right);
        }

        private const int MaximumDescriptionLength = 200;

        private const int MaximumStringLength = 50;

        private string _name;
        private string _description;
    }
}
