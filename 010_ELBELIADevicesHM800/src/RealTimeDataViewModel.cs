/*
 * Base for view models that expose a list of real-time data sources. A subclass supplies the list
 * through CreateDatasources, which is called lazily on the first read of Datasources.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight;

namespace ELBELIA.Devices.HM800
{
   public abstract class RealTimeDataViewModel : ViewModelBase
   {
      protected IList<RealTimeDatasource> _datasources;

      protected abstract IList<RealTimeDatasource> CreateDatasources();

      public IList<RealTimeDatasource> Datasources
      {
         get { return _datasources ?? (_datasources = CreateDatasources()); }
         // Replacing the list raises the change but does not clean up the sources it replaces.
         set
         {
            _datasources = value;
            RaisePropertyChanged("Datasources");
         }
      }

      public override void Cleanup()
      {
         base.Cleanup();

         // Each source is cleaned up and the list is dropped, so a later read of Datasources
         // builds a fresh list through CreateDatasources.
         if (_datasources != null)
         {
            foreach (var t in _datasources)
               t.Cleanup();
            _datasources = null;
         }
      }
   }
}
