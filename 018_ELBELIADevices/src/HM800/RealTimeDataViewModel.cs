/*
 * Base for real-time data view models: the data source list is created lazily through the
 * subclass's CreateDatasources, and every source in it is cleaned up on Cleanup.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight;

namespace ELBELIA.Devices.HM800
{
    public abstract class RealTimeDataViewModel : ViewModelBase
    {
        #region Members

        protected IList<RealTimeDatasource> _datasources;

        public IList<RealTimeDatasource> Datasources
        {
            // Built on first read; after Cleanup nulls the field, the next read builds a fresh
            // list.
            get { return _datasources ?? (_datasources = CreateDatasources()); }
            set
            {
                // Sources in a replaced list are not cleaned here; Cleanup acts only on the list
                // that is current.
                _datasources = value;
                RaisePropertyChanged("Datasources");
            }
        }

        protected abstract IList<RealTimeDatasource> CreateDatasources();

        #endregion

        public override void Cleanup()
        {
            base.Cleanup();

            if (_datasources != null)
            {
                foreach (var datasource in _datasources)
                {
                    datasource.Cleanup();
                }
                _datasources = null;
            }
        }
    }
}
