using ELBELIA.Alta.Map;

namespace ELBELIA.Alta.NoteTaking
{
    /// <summary>
    /// An editor of one trait's value, as the ten-key pad reads and writes it.
    /// </summary>
    public interface ITraitEditor
    {
        Trait Trait { get; }

        string StringValue { get; set; }
    }
}
