/*
 * Text input built on the shared base, optionally checked by the predicate handed to the base
 * constructor.
 */
using System;

namespace ELBELIA.Samples.ViewModel
{
    public class TextInputViewModel : InputViewModelBase<string>
    {
        public TextInputViewModel( string name, string savedValue, Predicate<string> validator = null ) : base( name, savedValue, validator )
        {
        }
    }
}
