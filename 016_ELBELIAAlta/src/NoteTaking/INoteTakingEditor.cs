using System;
using ELBELIA.Alta.ViewModels.NoteTaking;

namespace ELBELIA.Alta.NoteTaking
{
    /// <summary>
    /// One value editor of the note-taking grid, as the navigator moves focus through it.
    /// </summary>
    public interface INoteTakingEditor
    {
        event EventHandler EditorGotFocus;

        NoteTakingTraitValueViewModel ViewModel { get; }

        void SetFocus();
    }
}
