using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta.Logging;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.NoteTaking;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Views;
using JS.Common.Logging;

namespace ELBELIA.Alta.ViewModels.NoteTaking
{
	/// <summary>
	/// Represents a piece of data with a specific trait datatype
	/// </summary>
	public abstract class TraitDataViewModel : ViewModelBase, IDataErrorInfo, ITraitEditor
	{
		public static bool AreAllValidNumericChars(string str)
		{
			// Returns true for an empty string.
			return str.All(chr => Char.IsNumber(chr) || Char.IsDigit(chr));
		}

		#region Fields
		protected readonly INoteTakingNavigator NotesNavigator;

		bool _delayNextUpdate;
		FocusableEditor _editor;
		bool _hasFocus;
		string _lastSavedValue;
		ICommand _loadEditorCommand;
		ICommand _previewKeyDownCommand;
		bool _requestFocusOnLoad;
		ICommand _textPreviewCommand;
		string _value;
		readonly IIdentifierContext _identifierContext;
		Trait _trait;
		#endregion

		#region .ctor
		/// <summary>
		/// Initializes a new instance of the TraitDataViewModel class with the given notes navigator and trait
		/// </summary>
		/// <param name="trait">The trait of this data</param>
		/// <param name="traitData">The trait data value</param>
		/// <param name="notesNavigator">The notes navigator which this trait data will be a part of</param>
		/// <param name="mapStorageAccess">The access to the trait data storage</param>
		/// <param name="identifierContext">The identifier context</param>
		/// <param name="backupLogger">The backup logger</param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="trait"/> is null, 
		/// <paramref name="notesNavigator"/> is null, 
		/// <paramref name="mapStorageAccess"/> is null, 
		/// <paramref name="identifierContext"/> is null, 
		/// <paramref name="backupLogger"/> is null, 
		/// <paramref name="traitData"/> is null
		/// </exception>
		protected TraitDataViewModel(Trait trait, TraitData traitData, INoteTakingNavigator notesNavigator, IMapStorageAccess mapStorageAccess, IIdentifierContext identifierContext, IBackupLog backupLogger)
		{
			if (trait == null) throw new ArgumentNullException("trait");
			if (notesNavigator == null) throw new ArgumentNullException("notesNavigator");
			if (mapStorageAccess == null) throw new ArgumentNullException("mapStorageAccess");
			if (identifierContext == null) throw new ArgumentNullException("identifierContext");
			if (backupLogger == null) throw new ArgumentNullException("backupLogger");
			if (traitData == null) throw new ArgumentNullException("traitData");

			Trait = trait;
			NotesNavigator = notesNavigator;
			_identifierContext = identifierContext;
			_backupLogger = backupLogger;
			MapStorageAccess = mapStorageAccess;

			UpdateValueWithTraitData(traitData);

			mapStorageAccess.TraitDataChanged += OnTraitDataSaved;
		}

		#region ViewModelBase Implementation
		/// <summary>
		/// Deallocate objects and unhook event handlers
		/// </summary>
		public override void Cleanup()
		{
			base.Cleanup();

			MapStorageAccess.TraitDataChanged -= OnTraitDataSaved;
		}
		#endregion
		#endregion

		#region Events
		/// <summary>
		/// Raised when the trait data has received focus
		/// </summary>
		public event EventHandler GotFocus;
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the last saved value of this trait data
		/// </summary>
		public virtual string LastSaved
		{
			get { return _lastSavedValue; }
			protected set
			{
				_lastSavedValue = value;
				RaisePropertyChanged("LastSaved");
			}
		}

		/// <summary>
		/// Gets or sets the string value of the value being edited
		/// </summary>
		public virtual string StringValue
		{
			get { return _value; }
			set 
			{ 
				_value = value;
				// Reaching the trait's length counts as complete input: the value is saved and the
				// cursor moves to the next editor. Shorter input is saved in place.
				if (_value != null && _value.Length >= Trait.Length)
				{
					SaveAndMoveNext();
				}
				else
				{
					Save();
				}
				RaisePropertyChanged("StringValue"); 
			}
		}

		/// <summary>
		/// Gets the datatype of the trait value being edited
		/// </summary>
		public DataType DataType
		{
			get
			{ 
				return TraitData.DataType;
			}
		}

		/// <summary>
		/// Gets a string indicating whether there is any validation errors the user should know
		/// </summary>
		public string Error { get; protected set; }

		/// <summary>
		/// Gets or sets a value indicating whether the value this ViewModel represents has received keyboard focus
		/// </summary>
		public bool HasFocus
		{
			get { return _hasFocus; }
			set
			{
				// Set returns true only on a real change, so OnLostFocus runs once per focus loss.
				if (Set(ref _hasFocus, value) && !value)
				{
					OnLostFocus();
				}
			}
		}

		string _lastLogged;

		private void OnLostFocus()
		{
			// Logs on blur only when the value differs from the last logged one. A null
			// _lastLogged means nothing was logged or retrieved yet, so nothing is written.
			if (_lastLogged != StringValue
				&& _lastLogged != null)
			{
				LogToBackupLog(TraitData.TraitKey, StringValue);
			}
		}

		/// <summary>
		/// Gets the length, in characters, of the user-editable string
		/// </summary>
		public int Length
		{
			get 
			{
				return Trait.Length;
			}
		}

		protected void SaveAndMoveNext()
		{
			// Invalid input neither saves nor moves; the indexer reports the error.
			if (CanSaveValue())
			{
				SaveAll();
				NotesNavigator.MoveNext();
			}
		}

		/// <summary>
		/// Gets the command that handles the loading of the appropriate editor for this trait data
		/// </summary>
		public ICommand LoadEditorCommand
		{
			get
			{
				return _loadEditorCommand ?? (_loadEditorCommand = new RelayCommand<FocusableEditor>(LoadEditor));
			}
		}

		/// <summary>
		/// Gets the command that will handle notes taking key presses so that
		/// we can stop the key presses from affecting the Listview underneath
		/// </summary>
		public ICommand PreviewKeyDownCommand
		{
			get
			{
				return _previewKeyDownCommand ?? (_previewKeyDownCommand = new RelayCommand<System.Windows.Input.KeyEventArgs>(OnPreviewKeyDown));
			}
		}

		/// <summary>
		/// Gets the event that checks if we need to prevent entering 
		/// of invalid characters
		/// </summary>
		public ICommand TextPreviewCommand
		{
			get
			{
				return _textPreviewCommand ?? (_textPreviewCommand = new RelayCommand<TextCompositionEventArgs>(TextPreview));
			}
		}

		/// <summary>
		/// Gets the map storage access for saving trait data
		/// </summary>
		protected IMapStorageAccess MapStorageAccess { get; private set; }

		/// <summary>
		/// Gets the trait for this trait data
		/// </summary>
		public Trait Trait
		{
			get { return _trait; }
			protected set
			{
				var oldTrait = _trait;
				_trait = value;
				if (_trait != oldTrait)
				{
					RaisePropertyChanged("Trait");
				}
			}
		}

		/// <summary>
		/// Gets the trait data representing the data that stored in the StringValue
		/// </summary>
		protected TraitData TraitData { get; set; }

		public TraitData CurrentTraitData
		{
			get { return TraitData; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Gets a value indicating whether a given columns has an error
		/// </summary>
		/// <param name="columnName">The name of a column to check for errors</param>
		public virtual string this[string columnName]
		{
			get
			{
				Error = string.Empty;

				// Only StringValue is validated; any other column clears Error and returns an
				// empty string.
				if (columnName.Equals(ExtensionMethods.GetPropertyName(() => StringValue))
					&& !CanSaveValue())
				{
					Error = Resource.TraitDataViewModel_this_Invalid_Trait_Value;
				}

				return Error;
			}
		}

		private void LoadEditor(FocusableEditor editor)
		{
			// The old editor's handlers are removed before switching, so a reloaded view does not
			// raise focus events twice.
			if (_editor != null)
			{
				_editor.GotFocus -= OnEditorGotFocus;
				_editor.LostFocus -= OnEditorLostFocus;
			}

			_editor = editor;
			_editor.GotFocus += OnEditorGotFocus;
			_editor.LostFocus += OnEditorLostFocus;

			// Finishes a Focus call made before any editor existed.
			if (_requestFocusOnLoad)
			{
				_editor.Focus();
				_requestFocusOnLoad = false;
			}
		}

		readonly IBackupLog _backupLogger;

		private void LogToBackupLog(TraitDataKey traitData, string value)
		{
			try
			{
				// A null value is logged as an empty string.
				if (value == null)
				{
					value = string.Empty;
				}

				IList<string> logEntries = null;
				// Grid maps take range and row from the "RangeRow" identifier. When it is absent
				// logEntries stays null and nothing is logged. Other maps convert the physical
				// position to the display position.
				if (MapStorageAccess.MapContext.MapType == MapType.Grid)
				{
					var rangeRowData = MapStorageAccess.CachedStorage.AsMapStorage().GetIdentifierData(new IdentifierDataKey("RangeRow", new PlotKey(traitData.PlotKey.PlotRange, traitData.PlotKey.PlotRow)));
					if (rangeRowData != null)
					{
						var fourRowString = rangeRowData.Value.ToString();
						logEntries = new List<string>
						{
							DateTime.Now.ToShortDateString(),
							DateTime.Now.ToLongTimeString(),
							PhysicalToDisplayConverter.GetRangeFromFourRowString(fourRowString),
							PhysicalToDisplayConverter.GetRowFromFourRowString(fourRowString),
							Trait.Name, value
						};
					}
				}
				else
				{
					var actualPlot = MapStorageAccess.PlotDisplayConverter.CalculateDisplayPosition(new PlotPosition(traitData.PlotKey.PlotRange, traitData.PlotKey.PlotRow));
					logEntries = new List<string>
					{
						DateTime.Now.ToShortDateString(),
						DateTime.Now.ToLongTimeString(),
						actualPlot.Range.ToString(System.Globalization.CultureInfo.InvariantCulture),
						actualPlot.Row.ToString(System.Globalization.CultureInfo.InvariantCulture),
						Trait.Name, value
					};
				}

				// logEntries only decides whether to log. The logger receives the key and value,
				// not this list.
				if (logEntries != null)
				{
					_backupLogger.LogTraitData(MapStorageAccess, _identifierContext, traitData, value);
				}

				// Set only after the logger returns, so a failed write is retried on the next blur
				// or save.
				_lastLogged = value;
			}
			catch (Exception ex)
			{
				// Errors are logged, not rethrown, so a failed backup never blocks saving or
				// navigation.
				if (string.IsNullOrEmpty(value))
				{
					value = "[NULL]";
				}
				ErrorLogger.Error("Failed to log trait (" + Trait.Name + ", " + value + ") to backup log", ex);
			}
		}

		private void OnEditorGotFocus(object sender, EventArgs e)
		{
			// A repeated focus event for the editor that is already current is ignored, so
			// GotFocus is not raised twice.
			if (HasFocus
				&& NotesNavigator.Current != null
				&& NotesNavigator.Current.ViewModel != null
				&& NotesNavigator.Current.ViewModel.TraitData == this)
			{
				ErrorLogger.DebugFormatted("{0} already had focus", Trait.Name);
				return;
			}

			HasFocus = true;

			if (GotFocus != null)
			{
				GotFocus(sender, e);
			}
		}

		private void OnEditorLostFocus(object sender, EventArgs e)
		{
			HasFocus = false;
			// Clears the navigator's current editor only when this editor was current, so focus
			// moving to another editor keeps that one current.
			if (NotesNavigator != null
				&& NotesNavigator.Current != null
				&& NotesNavigator.Current.ViewModel != null
				&& NotesNavigator.Current.ViewModel.TraitData == this)
			{
				NotesNavigator.SetCurrent(null);
			}
		}

		private void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs obj)
		{
			switch (obj.Key)
			{
				case Key.Return:
					if (obj.Handled)
					{
						ErrorLogger.Debug("ENTER already handled");
						break;
					}
					// Enter is left unhandled while a notification is showing, so the key reaches
					// the notification.
					if (Mvvm.Overlay.Notification.NotificationHub.IsUserNotificationVisible)
					{
						ErrorLogger.WarnFormatted("ENTER pressed in note taking but notification was visible");
						break;
					}
					obj.Handled = true;
					OnEnterPress(obj);
					break;
				case Key.Up:
					// Arrow keys are marked handled before dispatch so the list view underneath
					// does not scroll. The handlers may later set Handled to the navigator's
					// result.
					obj.Handled = true;
					OnKeyUpPress(obj);
					break;
				case Key.Down:
					obj.Handled = true;
					OnKeyDownPress(obj);
					break;
				case Key.Left:
					obj.Handled = true;
					OnKeyLeftPress(obj);
					break;
				case Key.Right:
					obj.Handled = true;
					OnKeyRightPress(obj);
					break;
				default:
					if (!obj.Handled)
					{
						PreviewKeyDown(obj);
					}
					break;
			}
		}

		protected virtual void OnTraitDataSaved(object sender, PlotDataChangedEventArgs<TraitDataKey> e)
		{
			// Check if we should be updating the value in this data viewer
			if (e.DataKey == TraitData.TraitKey)
			{
				var traitData = MapStorageAccess.CachedStorage.AsMapStorage().GetTraitData(TraitData.TraitKey) ?? TraitData.Empty(TraitData.PlotKey, TraitData.TraitName, TraitData.DataType, TraitData.RepetitiveId);

				switch (TraitData.DataType)
				{
					case DataType.Integer:
						{
							var oldVal = traitData.NumericValue;
							var newValue = TraitData.NumericValue;
							if (oldVal != newValue)
							{
								SetTraitData(traitData, Trait, isRetreival: false);
							}
						}
						break;
					case DataType.Float:
						{
							var oldVal = traitData.DecimalValue;
							var newValue = TraitData.DecimalValue;
							if (oldVal != newValue)
							{
								SetTraitData(traitData, Trait, isRetreival: false);
							}
						}
						break;
					case DataType.DateTime:
						{
							var dt1 = traitData.DateTimeValue;
							var dt2 = TraitData.DateTimeValue;
							// Reloads when exactly one side is null or both dates differ; two
							// nulls mean no change.
							if (!(dt1 == null && dt2 == null) 
								&& ((dt1 == null && dt2 != null)
								|| (dt1 != null && (dt1.Value != dt2))))
							{
								SetTraitData(traitData, Trait, isRetreival: false);
							}
						}
						break;
					case DataType.String:
						{
							if (traitData.StringValue != TraitData.StringValue)
							{
								SetTraitData(traitData, Trait, isRetreival: false);
							}
						}
						break;
				}
			}
		}

		private void SaveAll()
		{
			try
			{
				// Log updated value to the back up log
				LogToBackupLog(TraitData.TraitKey, StringValue);
			}
			catch (Exception ex)
			{
				ErrorLogger.Error(ex.Message, ex);
			}

			// Make sure the plot row exists
			var plot = MapStorageAccess.CachedStorage.AsMapStorage().GetPlot(TraitData.TraitKey.PlotKey);
			// A value needs its plot row, so a missing plot is first stored as Planned.
			if (plot == null)
			{
                plot = new Plot(TraitData.TraitKey.PlotKey) { Status = PlotStatus.Active };
				MapStorageAccess.Storage.AsMapStorage().SavePlot(plot);
			}

			// Initialize the sequence number if it's not previously set
			if (plot.NoteTakingSequenceNumber == 0)
			{
				MapStorageAccess.Storage.AsMapStorage().SetSequenceNumber(plot, NavigationOrder.NoteTaking);
			}

			// Then save the new trait value
			Save();
		}

		private void TextPreview(TextCompositionEventArgs e)
		{
			// Each text fragment must parse as an int on its own, so signs and separators are
			// rejected.
			if (Trait.DataType == DataType.Integer)
			{
				int val;
				if (!int.TryParse(e.Text, out val))
				{
					e.Handled = true;
				}
			}
			else if (TraitData.DataType == DataType.Float)
			{
				if (String.IsNullOrWhiteSpace(e.Text))
				{
					e.Handled = true;
					return;
				}

				double val;

				// Can parse as a double
				if (Double.TryParse(e.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out val))
				{
				}
				else
				{
					var decimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
					if (e.Text == decimalSeparator)
					{
						// Blocks a second decimal separator in the value.
						if (!String.IsNullOrEmpty(StringValue) && StringValue.Contains(decimalSeparator))
						{
							e.Handled = true;
							return;
						}
					}
					else if (e.Text.EndsWith(decimalSeparator))
					{
						var text = e.Text.Replace(decimalSeparator, String.Empty);
						// Rejects fragments with more than one separator.
						if (text.Length + decimalSeparator.Length != e.Text.Length)
						{
							e.Handled = true;
						}

						if (!Double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out val))
						{
							e.Handled = true;
							return;
						}
					}
					else
					{
						e.Handled = true;
					}
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether the value this data viewmodel represents can be saved
		/// </summary>
		/// <returns>True if the value is valid and can be saved, false otherwise</returns>
		protected abstract bool CanSaveValue();

		/// <summary>
		/// Allow a short delay before performing an update
		/// </summary>
		public void DelayNextUpdate()
		{
			_delayNextUpdate = true;
		}

		/// <summary>
		/// Saves the current value of this trait data
		/// </summary>
		protected abstract void Save();

		/// <summary>
		/// Updates the currently visible editor to give it keyboard focus
		/// </summary>
		/// <returns>True if the focus was updated, false otherwise</returns>
		public bool Focus()
		{
			if (_editor != null)
			{
				if (HasFocus)
				{
					return true;
				}

				return _editor.Focus();
			}
			// With no editor yet loaded the request is stored and LoadEditor grants it.
			_requestFocusOnLoad = true;
			return false;
		}

		public void SetTraitData(TraitData data, Trait trait, bool isRetreival = false)
		{
			if (trait == null) throw new ArgumentNullException("trait");
			if (data == null) throw new ArgumentNullException("data");

			Trait = trait;
			TraitData = data;

			// After DelayNextUpdate, the shown value is refreshed about 275 ms later on a
			// thread-pool task instead of immediately. The flag stays set until that task runs.
			if (_delayNextUpdate)
			{
				ErrorLogger.DebugFormatted("Starting Lag update for {0} from [{1}] to [{2}]", Trait.Name, StringValue, TraitData.Value);
				var threadPoolScheduler = System.Threading.Tasks.TaskScheduler.Default;
				System.Threading.Tasks.Task.Factory.StartNew(() =>
				{
					System.Threading.Thread.Sleep(275);
					UpdateValueWithTraitData(TraitData);
					_delayNextUpdate = false;
				}, System.Threading.CancellationToken.None, System.Threading.Tasks.TaskCreationOptions.None, threadPoolScheduler);
			}
			else
			{
				UpdateValueWithTraitData(TraitData);
			}

			RaisePropertyChanged(() => Length);

			if (isRetreival)
			{
				// Makes the retrieved value the logged baseline so a later blur logs only real
				// edits.
				_lastLogged = StringValue;
			}
		}

		public bool IsDelayed
		{
			get { return _delayNextUpdate; }
		}

		protected virtual void OnKeyDownPress(System.Windows.Input.KeyEventArgs e)
		{
			if (_editor == null || NotesNavigator == null)
			{
				return;
			} 

			e.Handled = NotesNavigator.MoveDown().Result;
		}

		public virtual void OnEnterPress(System.Windows.Input.KeyEventArgs e)
		{
			if (String.IsNullOrEmpty(StringValue))
			{
				// An empty entry takes the trait's default value before validation. It is set on
				// the field directly so that no save or move happens here.
				_value = Convert.ToString(Trait.DefaultValue, System.Globalization.CultureInfo.CurrentCulture);
			}
			RaisePropertyChanged(() => StringValue);

			if (CanSaveValue())
			{
				SaveAndMoveNext();
			}
		}

		protected virtual void OnKeyLeftPress(System.Windows.Input.KeyEventArgs e)
		{
			if (_editor == null || NotesNavigator == null)
			{
				return;
			}

			// The caret moves inside the editor first; only at its edge does focus move to the
			// neighbouring editor.
			if (!_editor.MoveLeft())
			{
				e.Handled = NotesNavigator.MoveLeft().Result;
			}
		}

		protected virtual void OnKeyRightPress(System.Windows.Input.KeyEventArgs e)
		{
			if (_editor == null || NotesNavigator == null)
			{
				return;
			}

			if (!_editor.MoveRight())
			{
				e.Handled = NotesNavigator.MoveRight().Result;
			}
		}

		protected virtual void OnKeyUpPress(System.Windows.Input.KeyEventArgs e)
		{
			if (_editor == null || NotesNavigator == null)
			{
				return;
			}

			e.Handled = NotesNavigator.MoveUp().Result;
		}

		protected virtual void PreviewKeyDown(System.Windows.Input.KeyEventArgs e)
		{
		}

		/// <summary>
		/// Sets the value of this ViewModel without moving the notes taking position
		/// </summary>
		/// <param name="value">The value to be set on this ViewModel</param>
		protected virtual void SetValueWithoutMove(object value)
		{
			_value = Convert.ToString(value, System.Globalization.CultureInfo.CurrentCulture);
			RaisePropertyChanged(() => StringValue);
		}

		/// <summary>
		/// Sets the value without saving or moving, for values coming from storage.
		/// </summary>
		private void UpdateValueWithTraitData(TraitData traitData)
		{
			TraitData = traitData;
			SetValueWithoutMove(TraitData.Value);
		}
		#endregion
	}
}
