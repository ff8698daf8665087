/*
 * Runs an observation wedge whose behaviour comes from a Python script hosted by ScriptedPlugin.
 * ConfigureEngine adds header lines that give the script short names for the response helpers and
 * for AddTrait, which the script uses to declare its traits. When data is needed, the host calls
 * WedgeData, which hands the script wrapped position and trait objects plus the existing value.
 * When the script gives nothing back, WedgeData falls back to WedgeResponse.None. FetchData and
 * ObserverCount likewise go to the script's fetch_data function and observer_count member.
 */
using ELBELIA.Alta.Map;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Scripting;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELBELIA.Plugins.Scripting
{
    public class ScriptedObservationWedge : ScriptedPlugin, IObservationWedge, IDevice, IDisposable, IEnableable, IComponentContainer, ISettingsProvider, IInfoProvider, IDiagnosticsProvider, IDataSourcesProvider
    {
        private const string FetchDataMethodName = "fetch_data";

        private const string ObserverCountMemberName = "observer_count";

        private const string WedgeDataMethodName = "wedge_data";

        private readonly List<Trait> _traits = new List<Trait>();


        public ScriptedObservationWedge(PluginConfiguration pluginConfiguration, ScriptConfiguration scriptConfiguration) : base(pluginConfiguration, scriptConfiguration)
        {
        }


        public int? ObserverCount
        {
            get
            {
                object value;
                // Null when the script defines no observer_count; a value that Convert.ToInt32
                // cannot convert throws.
                if (this.EngineWrapper.TryGetMember(this.ScriptInstance, ScriptedObservationWedge.ObserverCountMemberName, out value))
                {
                    return new int?(Convert.ToInt32(value));
                }
                return default(int?);
            }
        }


        public IList<Trait> Traits
        {
            get
            {
                // Returns a copy, so callers cannot change the traits registered through AddTrait.
                return new List<Trait>(this._traits);
            }
        }



        public void AddTrait(string name, DataType data_type, string display_name = "", string description = "", object default_value = null)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("The trait name cannot be empty or null.");
            }

            // A blank display name falls back to the trait name, so add_trait("height", ...) is
            // titled "height".
            string title = string.IsNullOrWhiteSpace(display_name) ? name : display_name;
            Trait trait = new Trait(name, title, data_type)
            {
                DefaultValue = default_value,
                Description = description
            };
            this._traits.Add(trait);
        }

        public void FetchData()
        {
            TryExecuteMethod(FetchDataMethodName);
        }

        /// <summary>
        /// Provides data to the PLOT Collector application to be written back to the PLOT file.
        /// </summary>
        /// <param name="data">The data as a<see cref="Decimal"/>, <see cref="String"/>, or <see cref="Boolean"/></param>
        public WedgeResponse RespondWithData(object data)
        {
            return new WedgeResponse(WedgeAction.Auto, data);
        }


        public WedgeResponse WedgeData(DataPosition position, Trait trait, object existingData)
        {
            WedgeResponse response;
            // A null returned by the script and a failed execution both give WedgeResponse.None.
            if (TryExecuteMethod(WedgeDataMethodName, out response, new ScriptDataPosition(position), new ScriptTrait(trait), existingData))
                return response ?? WedgeResponse.None;

            return WedgeResponse.None;
        }

        /// <summary>
        /// Exposes <see cref="WedgeResponse"/>, <see cref="DataType"/>, and an API for providing data to the PLOT Collector application from a script.
        /// </summary>
        protected override void ConfigureEngine()
        {
            base.ConfigureEngine();
            
            ScriptHeader.Add("from ELBELIA.Plugins import WedgeAction, WedgeResponse");
            ScriptHeader.Add("from ELBELIA.Alta.Map import DataType");
            ScriptHeader.Add("add_trait = script_host.AddTrait");
            // manual_action and none_action are the WedgeResponse.Manual and None values.
            // data_action builds an Auto response from whatever value the script passes.
            ScriptHeader.Add("manual_action = WedgeResponse.Manual");
            ScriptHeader.Add("none_action = WedgeResponse.None");
            ScriptHeader.Add("data_action = script_host.RespondWithData");
        }
    }
}
