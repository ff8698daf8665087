using System.Collections.Generic;
using ELBELIA.Alta.Views;
using Mvvm.Overlay.Lightboxes;

namespace ELBELIA.Alta.ViewModels
{
    /// <summary>
    /// Represents a message that can be sent to invoke the import toolbox.
    /// </summary>
    public class ImportMapMessage : LightboxMessage<ImportToolbox>
    {
        /// <summary>
        /// Null or empty is rejected when the toolbox loads.
        /// </summary>
        private readonly IEnumerable<string> _importFiles;

        public ImportMapMessage(IEnumerable<string> importFiles)
        {
            _importFiles = importFiles;
            // Binds this message to ImportToolboxViewModel.
            ViewModelType = typeof(ImportToolboxViewModel);
        }

        public IEnumerable<string> ImportFiles
        {
            get { return _importFiles; }
        }
    }
}
