/*
 * Declares how the note-taking editors are navigated. A caller supplies ValueEditors, moves with
 * the Move methods or jumps to a trait data key with SetCurrent, and changes the collection order.
 * It listens to events for changes of current editor and order, reaching the end, and requests to
 * go back.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Messaging;

namespace ELBELIA.Alta.NoteTaking
{
    /// <summary>
    /// Moves focus through the note-taking editors and tells which one is current.
    /// </summary>
    public interface INoteTakingNavigator
    {
        event EventHandler<AsyncEventArgs> CollectionOrderChanged;

        event EventHandler<CurrentEditorChangedEventArgs> CurrentEditorChanged;

        event EventHandler<AsyncEventArgs> ReachedEnd;

        event EventHandler<AsyncEventArgs> NavigateBackRequested;

        NoteTakingCollectionOrder NoteTakingCollectionOrder { get; }

        INoteTakingEditor Current { get; }

        INoteTakingEditor Previous { get; }

        IList<INoteTakingEditor> ValueEditors { get; set; }

        Task ChangeCollectionOrder(NoteTakingCollectionOrder order);

        Task<bool> MoveDown();

        Task<bool> MoveLeft();

        Task MoveNext();

        Task<bool> MoveRight();

        Task<bool> MoveUp();

        void SetCurrent(TraitDataKey currentTraitDataKey);
    }
}
