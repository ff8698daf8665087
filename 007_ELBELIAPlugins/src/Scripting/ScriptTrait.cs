/*
 * Wraps a Trait for scripts, exposing its name, display name, description, data type, length and
 * default value as read-only snake_case properties that read the trait on each access.
 */
using System;
using ELBELIA.Alta.Map;

namespace ELBELIA.Plugins.Scripting
{
    public class ScriptTrait
    {
        #region Fields

        private readonly Trait _trait;

        #endregion Fields

        #region Constructors

        public ScriptTrait(Trait trait)
        {
            // Rejecting null here lets every property read _trait without a check.
            if (trait == null)
            {
                throw new ArgumentNullException("trait");
            }

            _trait = trait;
        }

        #endregion Constructors

        #region Properties

        public int length { get { return _trait.Length; } }

        public DataType data_type { get { return _trait.DataType; } }

        public object default_value { get { return _trait.DefaultValue; } }

        public string description { get { return _trait.Description; } }

        public string display_name { get { return _trait.DisplayName; } }

        public string name { get { return _trait.Name; } }

        #endregion Properties
    }

}
