/*
 * Event-argument types that carry the payload of storage notifications about navigation data,
 * quick notes, identifiers, plots and traits. Each one takes its values in the constructor and
 * exposes them through properties with private setters, so a handler sees exactly what the sender
 * passed in. Most derive from EventArgs, while QuickNoteChangedEventArgs and TraitSavedEventArgs
 * derive from AsyncEventArgs. The identifier-data and trait-data types carry an untyped object
 * value alongside a DataType, which a handler can use to interpret that value.
 */
using System;
using ELBELIA.Alta.Map;
namespace ELBELIA.Alta.Storage.Map
{
    public class NavigationDataUpdatedEventArgs : EventArgs
    {
        public Navigation.NavigationData NavigationData { get; private set; }
        public NavigationDataUpdatedEventArgs(Navigation.NavigationData navigationData)
        {
            NavigationData = navigationData;
        }
    }
    /// <summary>
    /// Derives from AsyncEventArgs, not EventArgs, so its handlers are typed against that base.
    /// </summary>
    public class QuickNoteChangedEventArgs : AsyncEventArgs
    {
        public PlotKey PlotKey { get; private set; }
        public string Note { get; private set; }
        public QuickNoteChangedEventArgs(PlotKey plotKey, string note)
        {
            PlotKey = plotKey;
            Note = note;
        }
    }
    public class IdentifierSavedEventArgs : EventArgs
    {
        public Identifier Identifier { get; private set; }
        public IdentifierSavedEventArgs(Identifier identifier)
        {
            Identifier = identifier;
        }
    }
    public class IdentifierDataSavedEventArgs : EventArgs
    {
        /// <summary>
        /// The key, value and type are passed in that order, the same order TraitDataSavedEventArgs
        /// uses.
        /// </summary>
        public IdentifierDataSavedEventArgs(IdentifierDataKey key, object value, DataType identifierType)
        {
            Value = value;
            IdentifierType = identifierType;
            DataKey = key;
        }
        public IdentifierDataKey DataKey { get; private set; }
        public DataType IdentifierType { get; private set; }
        public object Value { get; private set; }
    }
    public class SaveIdentifierValueDoubleEventArgs : EventArgs
    {
        public double Value { get; private set; }
        public IdentifierDataKey DataKey { get; private set; }
        /// <summary>
        /// The value comes before the key here, the reverse of the order
        /// IdentifierDataSavedEventArgs uses.
        /// </summary>
        public SaveIdentifierValueDoubleEventArgs(double value, IdentifierDataKey key)
        {
            Value = value;
            DataKey = key;
        }
    }
    public class IdentifierValueSavedEventArgs : EventArgs
    {
        public string Value { get; private set; }
        public IdentifierDataKey DataKey { get; private set; }
        public IdentifierValueSavedEventArgs(string value, IdentifierDataKey key)
        {
            Value = value;
            DataKey = key;
        }
    }
    public class PlotSavedEventArgs : EventArgs
    {
        public Plot Plot { get; private set; }
        public PlotSavedEventArgs(Plot plot)
        {
            Plot = plot;
        }
    }
    public class TraitDataSavedEventArgs : EventArgs
    {
        public TraitDataSavedEventArgs(TraitDataKey traitDataKey, object value, DataType dataType)
        {
            TraitDataKey = traitDataKey;
            Value = value;
            DataType = dataType;
        }
        public TraitDataKey TraitDataKey { get; private set; }
        public DataType DataType { get; private set; }
        public object Value { get; private set; }
    }
    public class TraitSavedEventArgs : AsyncEventArgs
    {
        public ELBELIA.Alta.Map.Trait Trait { get; private set; }
        public TraitSavedEventArgs(ELBELIA.Alta.Map.Trait t)
        {
            Trait = t;
        }
    }
}
