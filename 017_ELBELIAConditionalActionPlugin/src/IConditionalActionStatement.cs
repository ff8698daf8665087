/*
 * Contract for a named statement that can be switched active, holds lists of conditions and
 * actions, and exposes an evaluation point. It is initialized from an attachment, serializes to
 * text, and runs asynchronously with an observer, cycle numbers and a flush flag.
 */
namespace ELBELIA.ConditionalActionPlugin
{
    using ELBELIA.ConditionalActionPlugin.ViewModels;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    public interface IConditionalActionStatement
    {
        string Name { get; set; }
        bool IsActive { get; set; }
        int EvaluationPoint { get; set; }
        List<Condition> Conditions { get; set; }
        List<ConditionalAction> Actions { get; set; }

        void Initialize(ConditionalActionAttachment conditionalActionAttachment);
        EvaluationPoint GetEvaluationPoint();
        string Serialize();
        Task Run(ConditionalActionAttachment conditionalActionAttachment, int observer, int cycle, int completedCycles, bool flush);
    }
}
