using System;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using ELBELIA.Alta.Logging;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.NoteTaking;
using ELBELIA.Alta.Storage.Map;

namespace ELBELIA.Alta.ViewModels.NoteTaking
{
	/// <summary>
	/// Editor for one trait value of one plot; Update binds plot, trait and navigator, and
	/// RetrieveTraitData builds a TraitDataViewModel of the matching data type.
	/// </summary>
	public class NoteTakingTraitValueViewModel : ViewModelBase, DorneBex.Mvvm.ViewModel.IViewModel
	{
		/// <summary>
		/// Raised once the program's view model locator has let this view model go; its view listens for it.
		/// </summary>
		public event EventHandler Disposed;

		public void Dispose()
		{
			Cleanup();
			Disposed?.Invoke(this, EventArgs.Empty);
		}

		readonly IIdentifierContext _identifierContext;
		readonly IBackupLog _backupLogger;
		readonly IMapStorageAccess _storageAccess;
		readonly INoteTakingNavigator _noteTakingNavigator;
		TraitDataKey _dataKey;
		INoteTakingNavigator _notesNavigator;
		PlotPosition _plot;
		Trait _trait;
		TraitDataViewModel _traitData;

		/// <summary>
		/// Initializes a new instance of the NoteTakingTraitValueViewModel class
		/// </summary>
		/// <param name="storageAccess">The trait storage access object</param>
		/// <param name="noteTakingNavigator">The notes taking navigator</param>
		/// <param name="identifierContext">The identifier context</param>
		/// <param name="backupLogger">The backup logger</param>
		/// <exception cref="ArgumentNullException">
		/// 	<paramref name="storageAccess"/> is null, 
		/// 	<paramref name="noteTakingNavigator"/> is null, 
		/// 	<paramref name="identifierContext"/> is null, 
		/// 	<paramref name="backupLogger"/> is null
		/// </exception>
		public NoteTakingTraitValueViewModel(IMapStorageAccess storageAccess, INoteTakingNavigator noteTakingNavigator, IIdentifierContext identifierContext, IBackupLog backupLogger)
		{
			if (storageAccess == null) throw new ArgumentNullException("storageAccess");
			if (noteTakingNavigator == null) throw new ArgumentNullException("noteTakingNavigator");
			if (identifierContext == null) throw new ArgumentNullException("identifierContext");
			if (backupLogger == null) throw new ArgumentNullException("backupLogger");
			_storageAccess = storageAccess;
			_noteTakingNavigator = noteTakingNavigator;
			_identifierContext = identifierContext;
			_backupLogger = backupLogger;

			// Both subscriptions are removed in Cleanup, so Cleanup must run before this instance
			// is discarded or the navigator and storage keep it alive.
			_noteTakingNavigator.CurrentEditorChanged += OnEditorChanged;
			_storageAccess.TraitSaved += OnTraitSaved;
		}

		#region ViewModelBase Implementation
		/// <summary>
		/// Deallocates objects and unhooks event handlers
		/// </summary>
		public override void Cleanup()
		{
			base.Cleanup();

			_noteTakingNavigator.CurrentEditorChanged -= OnEditorChanged;
			_storageAccess.TraitSaved -= OnTraitSaved;

			if (TraitData != null)
			{
				TraitData.Cleanup();
			}
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets a value indicating whether this editor is the current selected trait editor in the notes navigator
		/// </summary>
		public bool IsCurrentEditor
		{
			get 
			{ 
				// Before the first Update there is no navigator, so the editor reports itself as
				// not current instead of throwing.
				if (NotesNavigator == null)
				{
					return false;
				}

				if (NotesNavigator.Current == null)
				{
					return false;
				}

				return NotesNavigator.Current.ViewModel == this;
			}
		}

		/// <summary>
		/// Gets the notes taking navigator that this editor is part of
		/// </summary>
		public INoteTakingNavigator NotesNavigator
		{
			get { return _notesNavigator; }
		}

		/// <summary>
		/// Gets the collector position of the trait value being edited in this editor
		/// </summary>
		public PlotPosition Plot
		{
			get { return _plot; }
		}

		/// <summary>
		/// Gets the trait for the trait value currently being edited in this editor
		/// </summary>
		public Trait Trait
		{
			get { return _trait; }
		}

		/// <summary>
		/// Gets the trait data which represents the value that is currently being edited in this editor
		/// </summary>
		public TraitDataViewModel TraitData
		{
			get { return _traitData; }
			private set
			{
				// The GotFocus handler moves with the instance, so only the current TraitData
				// forwards focus through this editor.
				if (_traitData != null)
				{
					_traitData.GotFocus -= OnTraitDataGotFocus;
				}
				_traitData = value;
				RaisePropertyChanged("TraitData");
				if (_traitData != null)
				{
					_traitData.GotFocus += OnTraitDataGotFocus;
				}
			}
		}

		/// <summary>
		/// Gets a key for this value which can be used to look up a TraitData object
		/// </summary>
		public TraitDataKey TraitDataKey
		{
			get
			{
				// The key is cached. For a repetitive trait it holds today's date, so a cached key
				// can point to an earlier day; RetrieveTraitData clears it first for that reason.
				// Trait and Plot must be set before the first read.
				return _dataKey ?? (_dataKey = new TraitDataKey(Trait.Name, Trait.Repetitive ? DateTime.Today : (DateTime?)null, new PlotKey(Plot)));
			}
		}
		#endregion

		#region Events
		/// <summary>
		/// Raised when the trait data has received focus
		/// </summary>
		public event EventHandler GotFocus;
		#endregion

		#region Methods
		/// <summary>
		/// Gets the id1 value of this trait
		/// </summary>
		/// <returns>The id1 value</returns>
		public Task<string> GetId1Value()
		{
			if (TraitDataKey != null)
			{
				return _identifierContext.GetId1Value(TraitDataKey.PlotKey);
			}

			return Task.FromResult<string>(null);
		}

		/// <summary>
		/// Gets the id2 value of this trait
		/// </summary>
		/// <returns>The id2 value</returns>
		public Task<string> GetId2Value()
		{
			if (TraitDataKey != null)
			{
				return _identifierContext.GetId2Value(TraitDataKey.PlotKey);
			}

			return Task.FromResult<string>(null);
		}

		/// <summary>
		/// Gets the id3 value of this trait
		/// </summary>
		/// <returns>The id3 value</returns>
		public Task<string> GetId3Value()
		{
			if (TraitDataKey != null)
			{
				return _identifierContext.GetId3Value(TraitDataKey.PlotKey);
			}

			return Task.FromResult<string>(null);
		}

		/// <summary>
		/// Gets the current trait data from storage
		/// </summary>
		/// <returns>True if the retrieved value is set and differs from the previous one, false otherwise</returns>
		public bool RetrieveTraitData()
		{
			// Returns false without touching storage until Update has supplied trait, plot and
			// navigator.
			if (Trait == null || Plot == null || NotesNavigator == null)
			{
				return false;
			}
			// Drops the cached key so the lookup uses the current trait, plot and date.
			_dataKey = null;

			var storage = _storageAccess.CachedStorage.AsMapStorage();
			// A value missing from storage becomes an empty TraitData, so TraitData is never built
			// from null.
			var traitData = storage.GetTraitData(TraitDataKey) ?? ELBELIA.Alta.Map.TraitData.Empty(TraitDataKey.PlotKey, TraitDataKey.TraitName, Trait.DataType, TraitDataKey.RepetitiveId);

			var oldTraitData = TraitData == null ? null : TraitData.CurrentTraitData;

			// A new editor is built only when the data type or pick-list kind changes; otherwise
			// the existing one is refilled, keeping its loaded editor and focus wiring.
			if (TraitData == null || TraitData.DataType != traitData.DataType || Trait.IsPickList != TraitData.Trait.IsPickList)
			{
				if (TraitData != null)
				{
					// The old instance must unhook from storage events or it keeps reacting to
					// saves.
					TraitData.Cleanup();
				}
				// We need to create a new ViewModel for different data types!
				switch (Trait.DataType)
				{
					case DataType.Integer:
						TraitData = new IntegerTraitData(Trait, traitData, NotesNavigator, _storageAccess, _identifierContext, _backupLogger);
						break;
					case DataType.Float:
						TraitData = new FloatTraitData(Trait, traitData, NotesNavigator, _storageAccess, _identifierContext, _backupLogger);
						break;
					case DataType.DateTime:
						TraitData = new DateTimeTraitData(Trait, traitData, NotesNavigator, _storageAccess, _identifierContext, _backupLogger);
						break;
					case DataType.String:
						if (Trait.IsPickList)
						{
							TraitData = new PickListTraitData(Trait, traitData, NotesNavigator, _storageAccess, _identifierContext, _backupLogger);
						}
						else
						{
							TraitData = new StringTraitData(Trait, traitData, NotesNavigator, _storageAccess, _identifierContext, _backupLogger);
						}
						break;
					default:
						// Any data type without an editor class here ends up in this exception.
						throw new ArgumentOutOfRangeException();
				}
			}
			else
			{
				// A retrieval also marks the value as already logged, so losing focus without an
				// edit writes no backup entry.
				TraitData.SetTraitData(traitData, Trait, isRetreival: true);
			}

			// The data is new if it has a value that differs from the previous one
			return traitData != null && traitData.Value != null && (oldTraitData == null || traitData.Value != oldTraitData.Value);
		}

		/// <summary>
		/// Sets the focus for this trait
		/// </summary>
		public void SetFocus()
		{
			if (TraitData != null)
			{
				TraitData.Focus();
			}
		}

		/// <summary>
		/// Updates this editor with a the new editing context
		/// </summary>
		/// <param name="collector">The new collector position</param>
		/// <param name="trait">The new trait</param>
		/// <param name="notesNavigator">The notes navigator for this trait data</param>
		/// <returns>True if the retrieved value is set and differs from the previous one, false otherwise</returns>
		public Task<bool> Update(PlotPosition collector, Trait trait, INoteTakingNavigator notesNavigator)
		{
			// Plot and trait are assigned before RetrieveTraitData, which reads both.
			_plot = collector;
			RaisePropertyChanged(() => Plot);
			_trait = trait;
			RaisePropertyChanged(() => Trait);

			_notesNavigator = notesNavigator;
			
			return Task.FromResult(RetrieveTraitData());
		}
		#endregion

		#region Event Handlers
		private void OnEditorChanged(object sender, CurrentEditorChangedEventArgs e)
		{
			RaisePropertyChanged(() => IsCurrentEditor);
		}

		private void OnTraitDataGotFocus(object sender, EventArgs e)
		{
			if (GotFocus != null)
			{
				GotFocus(this, e);
			}
		}

		private void OnTraitSaved(object sender, TraitSavedEventArgs e)
		{
			// Any save of the same trait, for any plot, reloads this editor at its own plot.
			if (e.Trait.Equals(Trait))
			{
				Update(Plot, e.Trait, NotesNavigator);
			}
		}
		#endregion 
	}
}
