/*
 * Carries one settable flag, false unless a holder sets it.
 */
namespace ELBELIA.Alta.Messaging
{
    public class PreventHarvestExitMessage
    {
        public bool PreventExit { get; set; }
    }
}
