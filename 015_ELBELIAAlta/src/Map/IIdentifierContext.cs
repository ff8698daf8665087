namespace ELBELIA.Alta.Map
{
    /// <summary>
    /// Up to three plot identifiers; the second and third can be hidden.
    /// </summary>
    public interface IIdentifierContext
    {
        event System.EventHandler SelectedIdChanged;

        Identifier Id1 { get; }
        Identifier Id2 { get; }
        bool Id2Visible { get; }
        Identifier Id3 { get; }
        bool Id3Visible { get; }
        void ChangeId1(string identifierName);
        void ChangeId2(string identifierName);
        void ChangeId2Visibility(bool visible);
        void ChangeId3(string identifierName);
        void ChangeId3Visibility(bool visible);

        /// <summary>
        /// Each getter reads the value of the currently selected identifier for a plot.
        /// </summary>
        string GetId1Value(PlotKey plotKey);
        string GetId2Value(PlotKey plotKey);
        string GetId3Value(PlotKey plotKey);
    }
}
