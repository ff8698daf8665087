/*
 * Asks a handler to build a Template for a navigation order, a set of data source names and custom
 * traits. A handler calls Handle to record the template and itself; both stay read-only to other
 * code.
 */
using System.Collections.Generic;
using ELBELIA.Alta.Navigation;

namespace ELBELIA.Alta.Map
{
    public class CreateTemplateArgs : System.EventArgs
    {
        public CreateTemplateArgs(NavigationOrder navigationOrder, IEnumerable<string> datasources, IEnumerable<Trait> customTraits)
        {
            _navigationOrder = navigationOrder;
            _datasources = datasources;
            _customTraits = customTraits;
        }

        public bool Handled { get; private set; }
        public NavigationOrder NavigationOrder
        {
            get
            {
                return _navigationOrder;
            }
        }
        public IEnumerable<string> DataSources
        {
            get
            {
                return _datasources;
            }
        }
        public IEnumerable<Trait> CustomTraits
        {
            get
            {
                return _customTraits;
            }
        }
        /// <summary>
        /// The only input that can still be changed after construction.
        /// </summary>
        public bool IsRepetitiveData { get; set; }
        public Template Template
        {
            get; private set;
        }
        /// <summary>
        /// Sets Handled, Template and Handler together, so Handled being true always comes with the
        /// template and handler passed; calling it again overwrites all three with the latest
        /// call's values.
        /// </summary>
        public void Handle(Template template, object handler)
        {
            Handled = true;
            Template = template;
            Handler = handler;
        }

        public object Handler
        {
            get; private set;
        }

        private readonly NavigationOrder _navigationOrder;
        private readonly IEnumerable<string> _datasources;
        private readonly IEnumerable<Trait> _customTraits;
    }
    
}
