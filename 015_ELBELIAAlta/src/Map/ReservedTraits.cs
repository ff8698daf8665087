/*
 * Keeps the trait names the map reserves, prebuilt device traits for weight, moisture and test
 * weight, and a static registry that turns device properties into traits. Every lookup by property
 * first raises TranslateDeviceProperty so subscribers can rename the property, and the translated
 * name is the registry key. The first request for a name creates the trait, taking its DataType
 * from the property's validator or formatter; later requests return that same object. Each request
 * then rewrites the shared trait's repetitive flag, description and units, and may unhide it, so
 * every holder sees the latest values.
 */
using System;
using System.Collections.Generic;
using ELBELIA.Alta.Exceptions;
using ELBELIA.Alta.Properties;
using ELBELIA.Devices.DeviceProperties;
using static ELBELIA.Devices.DeviceProperties.GrainGageDataUnits;

namespace ELBELIA.Alta.Map
{
    public static class ReservedTraits
    {
        /// <summary>
        /// Handlers run synchronously on the caller's thread with a null sender; setting Handled on
        /// the args makes their Name and DisplayName replace the property's own.
        /// </summary>
        public static event EventHandler<DevicePropertyTranslationEventArgs> TranslateDeviceProperty;

        /// <summary>
        /// Of these constants, only Weight, Moisture, TestWeight, SeqNum and HarvestSeqNum are
        /// checked by IsReservedTraitName; the others are plain name constants.
        /// </summary>
        public const string Cycle = "Cycle";
        public const string Date = "Date";
        public const string DateTime = "__Date/Time";
        public const string Id2 = "ID2";
        public const string Moisture = "Moisture";
        public const string QuickNote = "__QuickNote";
        public const string Range = "Range";
        public const string RangeRow = "RangeRow";
        public const string Row = "Row";
        public const string SeqNum = "__SEQ#";
        public const string HarvestSeqNum = "Harvest Sequence";
        public const string TestWeight = "TestWeight";
        public const string Time = "Time";
        public const string Weight = "Weight";
        public const string TraitName = "Trait Name";
        public const string TraitData = "Trait Data";

        public const string HopperWeight = "HopperWeight";
        public const string SubSampleWeight = "SubSampleWeight";

        /// <summary>
        /// These prebuilt traits are built in the static constructor and never added to
        /// RegisteredTraits, so GetRegisteredTrait never returns these objects.
        /// </summary>
        public static readonly Trait MoistureTrait;
        public static readonly Trait RepetitiveWeightTrait;
        public static readonly Trait RepetitiveMoistureTrait;
        public static readonly Trait TestWeightTrait;
        public static readonly Trait WeightTrait;

        /// <summary>
        /// Keyed by the translated property name with the default case-sensitive string comparer;
        /// RegisterTrait is the only method here that adds entries, and none removes them.
        /// </summary>
        private static readonly Dictionary<string, Trait> RegisteredTraits;

        static ReservedTraits()
        {
            RegisteredTraits = new Dictionary<string, Trait>();
            // CurrentTraitsName is a const declared below, so it is already usable here.
            CurrentTraits = new Trait(CurrentTraitsName, Resource.CurrentTraits, DataType.String);

            MoistureTrait = new Trait(Moisture, Resource.Moisture, DataType.Float)
            {
                DataSource = TraitDataSource.Device
            };
            MoistureTrait.SetUnits(
                MoistureDataSourceUnits.DefaultUnit,
                MoistureDataSourceUnits.MetricUnit,
                MoistureDataSourceUnits.EnglishUnit);

            RepetitiveWeightTrait = new Trait(Weight, Resource.Weight, DataType.Float)
            {
                Repetitive = true,
                DataSource = TraitDataSource.Device
            };
            RepetitiveWeightTrait.SetUnits(
                WeightDataSourceUnits.DefaultUnit,
                WeightDataSourceUnits.MetricUnit,
                WeightDataSourceUnits.EnglishUnit);

            // Shares the Moisture name and display text with MoistureTrait but is a separate
            // object with Repetitive set; RepetitiveWeightTrait and WeightTrait pair the same way.
            RepetitiveMoistureTrait = new Trait(Moisture, Resource.Moisture, DataType.Float)
            {
                Repetitive = true,
                DataSource = TraitDataSource.Device
            };
            RepetitiveMoistureTrait.SetUnits(
                MoistureDataSourceUnits.DefaultUnit,
                MoistureDataSourceUnits.MetricUnit,
                MoistureDataSourceUnits.EnglishUnit);

            TestWeightTrait = new Trait(TestWeight, Resource.TestWeightDisplay, DataType.Float)
            {
                DataSource = TraitDataSource.Device
            };
            TestWeightTrait.SetUnits(
                TestWeightDataSourceUnits.DefaultUnit,
                TestWeightDataSourceUnits.MetricUnit,
                TestWeightDataSourceUnits.EnglishUnit);

            WeightTrait = new Trait(Weight, Resource.Weight, DataType.Float)
            {
                DataSource = TraitDataSource.Device
            };
            WeightTrait.SetUnits(
                WeightDataSourceUnits.DefaultUnit,
                WeightDataSourceUnits.MetricUnit,
                WeightDataSourceUnits.EnglishUnit);
        }

        public const string CurrentTraitsName = "Current Traits";
        public static readonly Trait CurrentTraits;

        /// <summary>
        /// Gets a registered trait for the provided property name.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public static Trait GetRegisteredTrait(string propertyName)
        {
            // Lookups use the exact translated name, so a property's raw name finds nothing when a
            // translation handler renamed it; a null name makes ContainsKey throw.
            if (!RegisteredTraits.ContainsKey(propertyName))
            {
                return null;
            }

            return RegisteredTraits[propertyName];
        }

        /// <summary>
        /// Gets a trait for the data source.
        /// </summary>
        /// <param name="property"></param>
        /// <param name="previouslyRegistered"></param>
        /// <returns></returns>
        public static Trait GetTraitForDataSource(IDeviceProperty property, out bool previouslyRegistered)
        {
            // This is a visible request from a device, so an earlier hidden registration under the
            // same name becomes visible here.
            return GetTraitForProperty(property, false, TraitDataSource.Device, out previouslyRegistered);
        }

        /// <summary>
        /// Gets a trait for the data source.
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        public static Trait GetTraitForDataSource(IDeviceProperty property)
        {
            bool dummy;
            return GetTraitForProperty(property, false, TraitDataSource.Device, out dummy);
        }

        /// <summary>
        /// Gets a trait for the data dependency.
        /// </summary>
        /// <param name="property"></param>
        /// <param name="previouslyRegistered"></param>
        /// <returns></returns>
        public static Trait GetTraitForDependency(IDeviceProperty property, out bool previouslyRegistered)
        {
            // This is a hidden request with Dependency source; an existing entry keeps its Hidden
            // flag and DataSource, though its repetitive flag, description and units are still
            // refreshed.
            return GetTraitForProperty(property, true, TraitDataSource.Dependency, out previouslyRegistered);
        }

        /// <summary>
        /// A new trait for a device property under the given name and display name, with the data
        /// type and precision the property's registered trait has.
        /// </summary>
        public static Trait CreateTraitForProperty(IDeviceProperty property, TraitDataSource source, string name, string displayName)
        {
            // Registers the property as a side effect, hidden unless the source is Device; the
            // returned trait is a new, unregistered object that copies only DataType and
            // Precision.
            var registered = GetTraitForProperty(property, source != TraitDataSource.Device, source, out _);
            return new Trait(name, displayName, registered.DataType) { Precision = registered.Precision, DataSource = source };
        }

        /// <summary>
        /// Gets a trait for the data dependency.
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        public static Trait GetTraitForDependency(IDeviceProperty property)
        {
            bool dummy;
            return GetTraitForProperty(property, true, TraitDataSource.Dependency, out dummy);
        }

        /// <summary>
        /// Determines whether the name is a reserved or registered trait name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool IsReservedTraitName(string name)
        {
            // The five reserved names match case-insensitively, so "weight" or "WEIGHT" returns
            // true, while registered names must match exactly.
            if (name.ToUpperInvariant() == Weight.ToUpperInvariant())
            {
                return true;
            }

            if (name.ToUpperInvariant() == Moisture.ToUpperInvariant())
            {
                return true;
            }

            if (name.ToUpperInvariant() == TestWeight.ToUpperInvariant())
            {
                return true;
            }

            if (name.ToUpperInvariant() == SeqNum.ToUpperInvariant())
            {
                return true;
            }

            if (name.ToUpperInvariant() == HarvestSeqNum.ToUpperInvariant())
            {
                return true;
            }

            if (RegisteredTraits.ContainsKey(name))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Translates the <param name="property"></param> by raising a TranslateProperty event.
        /// If translations have been set up, the returned <see cref="IDeviceProperty"/> will be wrapped.
        /// If no translation is necessary, the <param name="property"></param> will be returned unchanged.
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        public static IDeviceProperty Translate(this IDeviceProperty property)
        {
            DevicePropertyTranslationEventArgs args;
            return Translate(property, out args);
        }

        /// <summary>
        /// Translates the <param name="property"></param> by raising a TranslateProperty event.
        /// If translations have been set up, the returned <see cref="IDeviceProperty"/> will be wrapped.
        /// If no translation is necessary, the <param name="property"></param> will be returned unchanged.
        /// </summary>
        /// <param name="property"></param>
        /// <param name="args"> </param>
        /// <returns></returns>
        public static IDeviceProperty Translate(this IDeviceProperty property, out DevicePropertyTranslationEventArgs args)
        {
            args = new DevicePropertyTranslationEventArgs(property);
            // Handlers see and may change args before the name is chosen; when none marks it
            // Handled, the property's own names are used.
            RaiseTranslateDeviceProperty(args);

            var name = args.Handled ? args.Name : property.Name;
            var displayName = args.Handled ? args.DisplayName : property.DisplayName;
            // Wrap is called on both paths, with the untranslated names when no handler handled
            // the event.
            return property.Wrap(name, displayName);
        }

        private static Trait GetTraitForProperty(IDeviceProperty dependency, bool hidden,
                                                 TraitDataSource source, out bool previouslyRegistered)
        {
            DevicePropertyTranslationEventArgs args;
            // Translation comes first because the registry is keyed by the translated name; args
            // is kept for its IsRepetitive flag below.
            var wrappedDependency = Translate(dependency, out args);

            string name = wrappedDependency.Name;
            string displayName = wrappedDependency.DisplayName;

            if (!RegisteredTraits.ContainsKey(name))
            {
                previouslyRegistered = false;

                // The type comes from the untranslated property's validator and formatter, tested
                // in this order: a numeric validator or pick-list formatter gives Int, a decimal
                // validator gives Float, a text validator gives String, and then the default
                // validator's value type decides.
                if (dependency.Validator is NumericPropertyValueValidator
                    || dependency.Formatter is PickListValueFormatter)
                {
                    // numeric properties and pick lists are stored as integers
                    RegisterTrait(name, displayName, DataType.Int, hidden, source);
                }
                else if (dependency.Validator is DecimalPropertyValueValidator)
                {
                    // set the precision to the validator's precision
                    RegisterTrait(name, displayName, DataType.Float, hidden, source);
                    // The trait was just added under this name, so the indexer finds it.
                    RegisteredTraits[name]
                        .Precision = ((DecimalPropertyValueValidator) dependency.Validator).Precision;
                }
                else if (dependency.Validator is TextPropertyValueValidator)
                {
                    // text property
                    RegisterTrait(name, displayName, DataType.String, hidden, source);
                }
                else
                {
                    // This branch runs only when none of the validator tests above matched. Any
                    // case this block does not register, such as a default validator with a
                    // DateTime value type, falls through to the final String registration.
                    // RegisterTrait skips that registration if a trait was already added.
                    var defaultValidator = dependency.Validator as DefaultPropertyValueValidator;
                    // Int32 maps to Int, Double or Single to Float, and String or Boolean to
                    // String.
                    if (defaultValidator != null)
                    {
                        // get the type from the DefaultPropertyValueValidator
                        Type type = defaultValidator.ValueType;

                        // for default properties, the value type can be bool, int, double, string
                        if (type == typeof (Int32))
                        {
                            RegisterTrait(name, displayName, DataType.Int, hidden, source);
                        }
                        else if (type == typeof (Double) || type == typeof (Single))
                        {
                            RegisterTrait(name, displayName, DataType.Float, hidden, source);
                        }
                        else if (type == typeof (String))
                        {
                            RegisterTrait(name, displayName, DataType.String, hidden, source);
                        }
                        else if (type == typeof (Boolean))
                        {
                            RegisterTrait(name, displayName, DataType.String, hidden, source);
                        }
                    }

                    // A property with no matching validator is registered as text, whether or not
                    // it has a formatter.
                    if (RegisteredTraits.ContainsKey(name) == false)
                    {
                        // every other property uses a string
                        RegisterTrait(name, displayName, DataType.String, hidden, source);
                    }
                }
            }
            else
            {
                // This branch only clears Hidden, never sets it. For example, a trait first
                // registered hidden through GetTraitForDependency becomes visible, with Device as
                // its source, once GetTraitForDataSource asks for it.
                previouslyRegistered = true;
                // only set it to non-hidden
                if (RegisteredTraits[name].Hidden && hidden == false)
                {
                    RegisteredTraits[name].Hidden = false;
                    RegisteredTraits[name].DataSource = source;
                }
            }

            // The rest runs for new and existing entries alike and changes the shared registered
            // object, so the latest call's repetitive flag, description and units apply to every
            // holder of this trait.
            var trait = RegisteredTraits[name];
            trait.Repetitive = args.IsRepetitive;
            if (source == TraitDataSource.Device)
            {
                trait.DataSource = source;
            }

            // Descriptions over 200 characters are cut to their first 200, so a 250-character
            // description keeps characters 0 to 199; null stays null.
            if (dependency.Description != null && dependency.Description.Length > 200)
            {
                trait.Description = dependency.Description.Substring(0, 200);
            }
            else
            {
                trait.Description = dependency.Description;
            }

            trait.SetUnits(dependency.DevicePropertyUnits.DefaultUnit, dependency.DevicePropertyUnits.MetricUnit,
                dependency.DevicePropertyUnits.EnglishUnit);
            return trait;
        }

        private static void RegisterTrait(string traitName, string displayName, DataType dataType, Boolean hidden,
            TraitDataSource source)
        {
            var newTrait = new Trait(traitName, displayName, dataType)
            {
                Hidden = hidden,
                DataSource = source
            };

            // The first registration for a name wins; a later call with a different type or flags
            // leaves the existing entry in place and drops newTrait.
            if (RegisteredTraits.ContainsKey(traitName) == false)
            {
                RegisteredTraits.Add(traitName, newTrait);
            }
        }

        private static void RaiseTranslateDeviceProperty(DevicePropertyTranslationEventArgs e)
        {
            // Copying the delegate to a local means a handler removed between the null check and
            // the call cannot leave a null delegate to invoke.
            var handler = TranslateDeviceProperty;

            if (handler != null)
            {
                // Sender is null because the event is static; all subscribers share one args
                // object, so the last one to set Name or DisplayName decides.
                handler(null, e);
            }
        }
    }
}
