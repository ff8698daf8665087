namespace ELBELIA.Alta.ViewModels
{
    /// <summary>
    /// A receiver sets PreventEnter on the shared instance to keep Enter from clicking the cycle button.
    /// </summary>
    internal class PreventEnterPressMessage
    {
        public bool PreventEnter { get; set; }
    }
}
