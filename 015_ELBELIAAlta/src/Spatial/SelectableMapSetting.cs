/*
 * Holds a map setting chosen from a list of values, with a saved value supplied and persisted
 * through delegates. The synchronous constructor reads the saved value at once and sets the
 * display value from it. The task-based constructor defers that read, wraps its task delegates in
 * blocking calls for the synchronous paths, and keeps the originals for ResetAsync and SaveAsync.
 * Both save paths record the display value as saved and invoke the save delegate only when there
 * is no error and the display value differs from the saved one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;

namespace ELBELIA.Alta.Spatial
{
    public class SelectableMapSetting : SpatialSetting
    {
        public SelectableMapSetting( string displayName,
                                     [Localizable( false )]
                                     string name,
                                     List<object> selectableValues,
                                     Func<object> retrieveSavedOrDefault,
                                     Action<SelectableMapSetting> saveAction )
            : base( name )
        {
            _retrieveSavedOrDefault = retrieveSavedOrDefault;
            _saveAction = saveAction;

            SelectableValues = selectableValues;

            DisplayValue = _savedValue = _retrieveSavedOrDefault();

            DisplayName = displayName;
        }

        /// <summary>
        /// The program's form: the saved value is read and written asynchronously; it is read on
        /// first use of <see cref="SavedValue"/> or by <see cref="ResetAsync"/>.
        /// </summary>
        public SelectableMapSetting( string displayName,
                                     [Localizable( false )]
                                     string name,
                                     List<object> selectableValues,
                                     Func<Task<object>> retrieveSavedOrDefault,
                                     Func<SelectableMapSetting, Task> saveAction )
            : base( name )
        {
            // These blocking wrappers let SavedValue, SaveSetting and Reset work with the
            // task-based delegates by waiting for each task to finish.
            _retrieveSavedOrDefault = () => retrieveSavedOrDefault().GetAwaiter().GetResult();
            _retrieveSavedOrDefaultAsync = retrieveSavedOrDefault;
            _saveAction = setting => saveAction( setting ).GetAwaiter().GetResult();
            _saveActionAsync = saveAction;

            SelectableValues = selectableValues;

            DisplayName = displayName;
        }

        private readonly Func<Task<object>> _retrieveSavedOrDefaultAsync;
        private readonly Func<SelectableMapSetting, Task> _saveActionAsync;

        public override async Task ResetAsync()
        {
            // Settings built with the synchronous constructor have no task delegate, so they fall
            // back to the base reset.
            if ( _retrieveSavedOrDefaultAsync == null )
            {
                await base.ResetAsync();
                return;
            }

            DisplayValue = _savedValue = await _retrieveSavedOrDefaultAsync();
        }

        public override async Task SaveAsync()
        {
            // This comparison is between object references, so a different instance holding an
            // equal value still counts as a change.
            if ( _saveActionAsync == null || HasError || SavedValue == DisplayValue )
            {
                await base.SaveAsync();
                return;
            }

            // The saved value is recorded before the save delegate runs, so the delegate sees
            // SavedValue equal to DisplayValue.
            _savedValue = DisplayValue;
            await _saveActionAsync( this );
            NotifySaved();
        }

        private readonly Action<SelectableMapSetting> _saveAction;
        private List<object> _selectableValues;

        public List<object> SelectableValues
        {
            get { return _selectableValues; }
            set
            {
                _selectableValues = value;
                RaisePropertyChanged( () => SelectableValues );
            }
        }

        private readonly Func<object> _retrieveSavedOrDefault;
        private object _savedValue;

        public object SavedValue
        {
            // Loaded on first read when unset; in the task-based form this blocks on the retrieve
            // task, and a retrieved null is fetched again on every read.
            get { return _savedValue ?? ( _savedValue = _retrieveSavedOrDefault() ); }
        }

        protected override bool SaveSetting()
        {
            if ( HasError )
            {
                return false;
            }

            if ( SavedValue == DisplayValue )
            {
                return false;
            }

            _savedValue = DisplayValue;
            _saveAction( this );

            return true;
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public override void Reset()
        {
            // Only the display value is refreshed here; the cached saved value keeps whatever it
            // held.
            DisplayValue = _retrieveSavedOrDefault();
        }
    }
}
