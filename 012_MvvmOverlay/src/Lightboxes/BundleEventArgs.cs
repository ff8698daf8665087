using System;
using System.Collections.Generic;

namespace Mvvm.Overlay.Lightboxes
{
    /// <summary>
    /// Named values a lightbox hands back to its sender.
    /// </summary>
    public class BundleEventArgs : EventArgs
    {
        public static new readonly BundleEventArgs Empty = new BundleEventArgs(null);

        public BundleEventArgs(IDictionary<string, object> bundle)
        {
            Bundle = bundle;
        }

        public IDictionary<string, object> Bundle { get; private set; }

        /// <summary>
        /// Gives false and null when there is no bundle or no value under the key.
        /// </summary>
        public bool TryGetValue(string key, out object value)
        {
            value = null;
            return Bundle != null && Bundle.TryGetValue(key, out value);
        }
    }
}
