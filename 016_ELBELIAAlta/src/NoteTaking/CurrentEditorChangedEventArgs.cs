/*
 * Holds the note-taking editor that was current before a change and the one current after it. Both
 * are set once in the constructor and read back unchanged, and neither is checked for null.
 */
using System;
using ELBELIA.Alta.Views;

namespace ELBELIA.Alta.NoteTaking
{
    public class CurrentEditorChangedEventArgs : AsyncEventArgs
    {
        private readonly INoteTakingEditor _current;
        private readonly INoteTakingEditor _previous;

        public CurrentEditorChangedEventArgs(INoteTakingEditor previous, INoteTakingEditor current)
        {
            _previous = previous;
            _current = current;
        }

        public INoteTakingEditor Previous => _previous;

        public INoteTakingEditor Current => _current;
    }
}
