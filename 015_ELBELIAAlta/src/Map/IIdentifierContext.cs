using System;
using System.Threading.Tasks;

namespace ELBELIA.Alta.Map
{
    /// <summary>
    /// Up to three plot identifiers; the second and third can be hidden.
    /// </summary>
    public interface IIdentifierContext
    {
        event EventHandler<AsyncEventArgs> SelectedIdChanged;

        Identifier Id1 { get; }
        Identifier Id2 { get; }
        bool Id2Visible { get; }
        Identifier Id3 { get; }
        bool Id3Visible { get; }
        Task ChangeId1(string identifierName);
        Task ChangeId2(string identifierName);
        Task ChangeId2Visibility(bool visible);
        Task ChangeId3(string identifierName);
        Task ChangeId3Visibility(bool visible);

        /// <summary>
        /// Each getter reads the value of the currently selected identifier for a plot.
        /// </summary>
        Task<string> GetId1Value(PlotKey plotKey);
        Task<string> GetId2Value(PlotKey plotKey);
        Task<string> GetId3Value(PlotKey plotKey);
    }
}
