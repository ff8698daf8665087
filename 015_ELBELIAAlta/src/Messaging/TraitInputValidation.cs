/*
 * Holds the result of validating one trait input: the trait, its value and several flags, all
 * settable and defaulting to null or false.
 */
namespace ELBELIA.Alta.Messaging
{
    public class TraitInputValidation
    {
        public string TraitName { get; set; }
        public string TraitValue { get; set; }
        public bool InputError { get; set; }
        public bool MoveFocus { get; set; }
        public bool ReachedEnd { get; set; }
        public bool Handled { get; set; }
        public bool ResetTraitFocus { get; set; }
    }
}
