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

        /// <summary>
        /// The program's form: the identifier's place among the shown selected ones (1 to 3), or -1
        /// when it is not one of them.
        /// </summary>
        int GetSelectedId(Identifier identifier) =>
            identifier?.Name == Id1?.Name ? 1
            : Id2Visible && identifier?.Name == Id2?.Name ? 2
            : Id3Visible && identifier?.Name == Id3?.Name ? 3
            : -1;
    }
}
