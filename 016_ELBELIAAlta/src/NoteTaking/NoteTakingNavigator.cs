/*
 * Tracks which note-taking editor is current and moves through a set of value editors in two ways:
 * arrow moves over the flat ValueEditors list, or MoveNext along a plot-first or trait-first
 * ordering. Setting ValueEditors rebuilds the plot and trait groupings, hooks each editor's focus
 * event so a focused editor becomes Current, and focuses the first editor. The arrow moves use the
 * number of distinct traits as the row length of a grid. MoveNext follows the linked list chosen
 * by NoteTakingCollectionOrder. When Current is cleared, a background task tries to give focus
 * back to the editor that lost it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Messaging;
using ELBELIA.Alta.Views;
using Mvvm.Overlay.Notification;
using Mvvm.Overlay.ViewModels;

namespace ELBELIA.Alta.NoteTaking
{
    public class NoteTakingNavigator : INoteTakingNavigator
    {
        /// <summary>
        /// Selects which linked list MoveNext walks.
        /// </summary>
        private NoteTakingCollectionOrder _noteTakingCollectionOrder;
        private INoteTakingEditor _current;
        /// <summary>
        /// Cached plot-first ordering, built on the first read of PlotFirstList and dropped by
        /// UpdateLists.
        /// </summary>
        private LinkedList<INoteTakingEditor> _plotFirstList;
        /// <summary>
        /// Editors grouped by plot position, filled by UpdateLists in ValueEditors order.
        /// </summary>
        private Dictionary<PlotPosition, IList<INoteTakingEditor>> _plotToEditor;
        private LinkedList<INoteTakingEditor> _traitFirstList;
        /// <summary>
        /// Editors grouped by trait; the arrow moves use its key count as the row length.
        /// </summary>
        private Dictionary<Trait, IList<INoteTakingEditor>> _traitToEditor;
        private IList<INoteTakingEditor> _valueEditors;
        /// <summary>
        /// The editor that was Current before the last assignment, which MoveNext falls back to
        /// when Current is null.
        /// </summary>
        private INoteTakingEditor _previous;

        public event EventHandler<AsyncEventArgs> CollectionOrderChanged;

        public event EventHandler<CurrentEditorChangedEventArgs> CurrentEditorChanged;

        public event EventHandler<AsyncEventArgs> ReachedEnd;

        public event EventHandler<AsyncEventArgs> NavigateBackRequested;

        public INoteTakingEditor Previous
        {
            get { return _previous; }
        }

        public NoteTakingCollectionOrder NoteTakingCollectionOrder
        {
            get { return _noteTakingCollectionOrder; }
            set
            {
                // Assigning the same order does nothing, so handlers only see real changes.
                if (_noteTakingCollectionOrder == value)
                {
                    return;
                }

                _noteTakingCollectionOrder = value;
                // Unlike ChangeCollectionOrder, this raises the event through a plain Invoke and
                // gives the caller nothing to wait on.
                RaiseCollectionOrderChanged();
            }
        }

        public INoteTakingEditor Current
        {
            get { return _current; }
            set
            {
                // _previous is overwritten on every assignment, even when the same editor is
                // assigned again.
                _previous = _current;
                var old = _current;
                _current = value;
                // Only a change from an editor to null starts the refocus loop; clearing a Current
                // that is already null does not.
                if (value == null && old != null)
                {
                    // Toggle focus back to the previous editor if focus is lost
                    Task.Run(() =>
                              {
                                  var startTime = Stopwatch.StartNew();
                                  // The loop polls for at most 60 seconds and stops as soon as
                                  // some editor becomes Current, for example through a focus event
                                  // or the assignment below.
                                  while (Current == null && startTime.ElapsedMilliseconds < 60000)
                                  {
                                      // Needed in case no changes are done to Current while we keep focus.
                                      Thread.Sleep(80); // 12.5 times per sec.

                                      // a foreground operation (e.g. scan) in progress postpones refocusing.
                                      if (UserNotificationViewModel.IsNotificationVisible)
                                      {
                                          // While a notification is visible the loop keeps waiting
                                          // without refocusing, but the 60 second limit still
                                          // applies.
                                          continue;
                                      }
                                      else if (Current != null)
                                      {
                                          break;
                                      }
                                      
                                      // Focus is read and changed on the UI thread, so the check
                                      // is queued there each pass without waiting for it. Several
                                      // checks can therefore be pending at once, and each one
                                      // re-checks Current before acting.
                                      Application.Current.BeginInvokeOnUI(
                                          () =>
                                          {
                                              // Nothing happens while the left mouse button is
                                              // held, or when focus is already inside a text box.
                                              if (Mouse.LeftButton != MouseButtonState.Pressed && Current == null)
                                              {
                                                  if (Keyboard.FocusedElement == null ||Keyboard.FocusedElement as TextBoxBase == null )
                                                  {
                                                      if (Keyboard.FocusedElement is ComboBox || Keyboard.FocusedElement is ComboBoxItem)
                                                        {
                                                            // Allow to navigation menu elements until a editor got focus
                                                            return;
                                                        }
                                                        else if(Keyboard.FocusedElement is ScrollViewer && startTime.ElapsedMilliseconds < 750)
                                                        {
                                                            //Tool like loupes are using a scrollbar to get focus back if needed, so we wait a little bit.
                                                            return;
                                                        }
                                                      else
                                                    {
                                                            // user has loss focus, toggle to previous editor and stop timeout.
                                                            old.SetFocus();
                                                            // Assigning old ends the polling loop at its next
                                                            // check and raises CurrentEditorChanged from null
                                                            // back to old.
                                                            Current = old;
                                                        }
                                                  }
                                              }
                                          });

                                  }
                              });
                }

                // This is raised after the refocus task has started, and only when the editor
                // actually changed.
                NotifyCurrentEditorChanged(old, _current);
            }
        }

        public LinkedList<INoteTakingEditor> PlotFirstList
        {
            // The list is built lazily from _plotToEditor, which UpdateLists must have filled
            // first.
            get { return _plotFirstList ?? (_plotFirstList = CreatePlotFirstList()); }
        }

        public LinkedList<INoteTakingEditor> TraitFirstList
        {
            get { return _traitFirstList ?? (_traitFirstList = CreateTraitFirstList()); }
        }

        public IList<INoteTakingEditor> ValueEditors
        {
            get { return _valueEditors; }
            set
            {
                _valueEditors = value;
                // Setting the list moves Current to the first editor and focuses it; a null or
                // empty list leaves the previous groupings in place.
                UpdateLists();
            }
        }

        public bool MoveDown()
        {
            // Returns false until a non-empty ValueEditors list has been processed by UpdateLists.
            if (_valueEditors == null || _traitToEditor == null)
            {
                return false;
            }

            // From the last editor the move wraps to the first; if the list is empty,
            // FirstOrDefault is null and false is returned.
            if (Current == _valueEditors.LastOrDefault())
            {
                this.Current = _valueEditors.FirstOrDefault();
                if (this.Current != null)
                {
                    this.Current.SetFocus();
                    return true;
                }

                return false;
            }

            var currentIndex = this._valueEditors.IndexOf(this.Current);
            // A Current that is not in the list gives -1 and the move fails; the last index was
            // handled above, so currentIndex + 1 stays in range.
            if (currentIndex >= 0)
            {
                this.Current = this._valueEditors[currentIndex + 1];
                this.Current.SetFocus();
                return true;
            }

            return false;
        }

        public bool MoveLeft()
        {
            if (_valueEditors == null || _traitToEditor == null)
            {
                return false;
            }

            var currentIndex = this._valueEditors.IndexOf(this.Current);
            // With K distinct traits as the row length, an index of K or more steps back one row:
            // for K = 3, index 4 goes to index 1.
            if (currentIndex >= this._traitToEditor.Keys.Count)
            {
                // If Positional List 
                this.Current = this._valueEditors[currentIndex - this._traitToEditor.Keys.Count];
                this.Current.SetFocus();
                return true;
            }

            if (currentIndex > 0) // Index or Maps
            {
                // move to Previous regarding first line or Index always
                var newIndex = this._valueEditors.Count - 1 - (this._traitToEditor.Keys.Count - (currentIndex % this._traitToEditor.Keys.Count));
                // From the first row the move wraps toward the end of the list: with 6 editors and
                // K = 3, index 1 gives 6 - 1 - (3 - 1) = 3 and index 2 gives 4.
                if (newIndex >= 0)
                {
                    this.Current = this._valueEditors[newIndex];
                    this.Current.SetFocus();
                    return true;
                }
            }
            // Index 0, a Current that is not in the list, or a negative target falls through to a
            // back request, and true is still returned.
            this.RaiseNavigateBackRequest();

            return true;
        }

        public void MoveNext()
        {
            LinkedListNode<INoteTakingEditor> current;
            // The start is Current, or the previous editor when Current is null, looked up in the
            // list for the active order.
            switch (this.NoteTakingCollectionOrder)
            {
                case NoteTakingCollectionOrder.Position:
                    current = this.PlotFirstList.Find(this.Current ?? this._previous);
                    break;
                case NoteTakingCollectionOrder.Trait:
                    current = this.TraitFirstList.Find(this.Current ?? this._previous);
                    break;
                default:
                    // Any order other than Position or Trait throws.
                    throw new ArgumentOutOfRangeException();
            }

            // If the start editor is not in the list or is its last node, ReachedEnd is raised
            // instead of moving.
            if (current != null && current.Next != null)
            {
                this.Current = current.Next.Value;
                this.Current.SetFocus();
            }
            else
            {
                RaiseReachedEnd();
            }
        }

        public bool MoveRight()
        {
            if (_valueEditors == null || _traitToEditor == null)
            {
                return false;
            }

            var currentIndex = this._valueEditors.IndexOf(this.Current);
            // Steps forward one row of K editors while that stays inside the list: with K = 3 and
            // 6 editors, index 1 goes to 4.
            if (currentIndex + this._traitToEditor.Keys.Count < this._valueEditors.Count)
            {
                // If Positional List 
                this.Current = this._valueEditors[currentIndex + this._traitToEditor.Keys.Count];
                this.Current.SetFocus();
                return true;
            }

            if (Current != _valueEditors.LastOrDefault())
            {
                // move to next regarding first line or Index and return to next
                var newIndex = (currentIndex % this._traitToEditor.Keys.Count) + 1;

                if (newIndex > 0 && newIndex < this._valueEditors.Count) //Index or Maps
                {
                    this.Current = this._valueEditors[newIndex];
                    this.Current.SetFocus();
                    return true;
                }
            }


            // Reached from the last editor, or when no target index fits; true is returned either
            // way.
            RaiseReachedEnd();

            return true;
        }

        public bool MoveUp()
        {
            if (_valueEditors == null || _traitToEditor == null)
            {
                return false;
            }

            var currentIndex = this._valueEditors.IndexOf(this.Current);
            // Moves to the previous index; from index 0, or when Current is not in the list, the
            // move wraps to the last editor.
            if (currentIndex > 0)
            {
                this.Current = this._valueEditors[currentIndex - 1];
                this.Current.SetFocus();
                return true;
            }
            else if (this._valueEditors.Count > 0)
            {
                this.Current = this._valueEditors[this._valueEditors.Count - 1];
                this.Current.SetFocus();
            }

            // Returns true even when the list is empty and nothing moved.
            return true;
        }

        /// <summary>
        /// Unlike the property setter, this returns the task from InvokeAsync so callers can wait
        /// on the handlers.
        /// </summary>
        public Task ChangeCollectionOrder(NoteTakingCollectionOrder order)
        {
            if (_noteTakingCollectionOrder == order)
            {
                return Task.CompletedTask;
            }

            _noteTakingCollectionOrder = order;
            return CollectionOrderChanged.InvokeAsync(this);
        }

        /// <summary>
        /// The interface's asynchronous moves run the synchronous versions and wrap their results
        /// in completed tasks.
        /// </summary>
        Task<bool> INoteTakingNavigator.MoveDown() => Task.FromResult(MoveDown());

        Task<bool> INoteTakingNavigator.MoveLeft() => Task.FromResult(MoveLeft());

        Task INoteTakingNavigator.MoveNext()
        {
            MoveNext();
            return Task.CompletedTask;
        }

        Task<bool> INoteTakingNavigator.MoveRight() => Task.FromResult(MoveRight());

        Task<bool> INoteTakingNavigator.MoveUp() => Task.FromResult(MoveUp());

        public void SetCurrent(TraitDataKey currentTraitDataKey)
        {
            if (_valueEditors == null)
            {
                return;
            }

            // A null key first clears Current, which starts the refocus loop if an editor was
            // current.
            if(currentTraitDataKey == null && this.Current != null)
            {
                this.Current = null;
            }
            // The first editor whose TraitDataKey matches by == becomes Current, without moving
            // focus; if nothing matches, Current keeps its value.
            foreach (var valueEditor in _valueEditors)
            {
                if (valueEditor.ViewModel.TraitDataKey == currentTraitDataKey)
                {
                    this.Current = valueEditor;
                    break;
                }
            }
        }

        private LinkedList<INoteTakingEditor> CreatePlotFirstList()
        {
            LinkedList<INoteTakingEditor> result = new LinkedList<INoteTakingEditor>();

            // Concatenates each plot's editors in the order the dictionary enumerates its groups;
            // within a group, editors keep their ValueEditors order.
            foreach (INoteTakingEditor valueEditors in this._plotToEditor.SelectMany(item => item.Value))
            {
                result.AddLast(valueEditors);
            }
            return result;
        }

        private LinkedList<INoteTakingEditor> CreateTraitFirstList()
        {
            LinkedList<INoteTakingEditor> result = new LinkedList<INoteTakingEditor>();

            // Same as CreatePlotFirstList, but grouped by trait.
            foreach (INoteTakingEditor valueEditors in this._traitToEditor.SelectMany(item => item.Value))
            {
                result.AddLast(valueEditors);
            }
            return result;
        }

        private void NotifyCurrentEditorChanged(INoteTakingEditor previous, INoteTakingEditor current)
        {
            // Handlers only see real changes; assigning the same editor raises nothing.
            if (previous == current)
            {
                return;
            }

            EventHandler<CurrentEditorChangedEventArgs> currentEditorChanged = CurrentEditorChanged;
            if (currentEditorChanged != null)
            {
                currentEditorChanged(this, new CurrentEditorChangedEventArgs(previous, current));
            }
        }

        private void OnValueEditorReceivedFocus(object sender, EventArgs e)
        {
            // Hooked to every editor in UpdateLists, so an editor that reports focus becomes
            // Current.
            var editor = sender as INoteTakingEditor;
            if (editor != null)
            {
                Current = editor;
            }
        }

        private void RaiseCollectionOrderChanged()
        {
            CollectionOrderChanged?.Invoke(this, new AsyncEventArgs());
        }

        private void UpdateLists()
        {
            // A null or empty list returns early, keeping the old dictionaries and cached lists.
            if (ValueEditors == null || ValueEditors.Count == 0)
            {
                return;
            }

            // The cached linked lists are dropped so the next read rebuilds them from the new
            // dictionaries.
            _plotFirstList = null;
            _traitFirstList = null;
            _plotToEditor = new Dictionary<PlotPosition, IList<INoteTakingEditor>>();
            _traitToEditor = new Dictionary<Trait, IList<INoteTakingEditor>>();
            foreach (INoteTakingEditor valueEditor in ValueEditors)
            {
                valueEditor.EditorGotFocus += OnValueEditorReceivedFocus;

                // Editors with the same plot share one list, in the order they appear in
                // ValueEditors.
                if (!_plotToEditor.ContainsKey(valueEditor.ViewModel.Plot))
                {
                    _plotToEditor.Add(valueEditor.ViewModel.Plot, new List<INoteTakingEditor>());
                }

                _plotToEditor[valueEditor.ViewModel.Plot].Add(valueEditor);

                if (!_traitToEditor.ContainsKey(valueEditor.ViewModel.Trait))
                {
                    _traitToEditor.Add(valueEditor.ViewModel.Trait, new List<INoteTakingEditor>());
                }

                _traitToEditor[valueEditor.ViewModel.Trait].Add(valueEditor);
            }

            // Set the initial editor of the list
            Current = ValueEditors[0];
            // The first editor becomes Current and receives focus, so every successful assignment
            // of ValueEditors also moves focus.
            Current.SetFocus();
        }

        protected virtual void RaiseNavigateBackRequest()
        {
            NavigateBackRequested?.Invoke(this, new AsyncEventArgs());
        }

        /// <summary>
        /// Raised by MoveNext and MoveRight when there is no further editor in that direction.
        /// </summary>
        protected virtual void RaiseReachedEnd()
        {
            ReachedEnd?.Invoke(this, new AsyncEventArgs());
        }
    }
}
