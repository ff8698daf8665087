using System.Collections.Generic;
using GalaSoft.MvvmLight;
using ELBELIA.Alta;

namespace ELBELIA.Plugins.Services
{
    /// <summary>
    /// Extends ICleanup, so the host calls Cleanup when the provider's views are no longer needed.
    /// </summary>
    public interface IQuadViewProvider : ICleanup
    {
        IReadOnlyList<IQuadView> QuadViews { get; }

        /// <summary>
        /// Lets a provider see or adjust a layout before it is applied; isDefault marks the
        /// built-in layout.
        /// </summary>
        void OnPreviewLoadQuadSetup(QuadSetup quadSetup, bool isDefault, IApplicationServiceProvider serviceProvider);
        void OnLoadQuadScreen(IQuadViewHost<IQuadView> host);
        void OnPreviewRequestQuadViews(IApplicationServiceProvider serviceProvider);
    }
}
