/*
 * Supplies quad views and hooks around loading a quad setup and screen, with default bodies that
 * bridge the synchronous and asynchronous forms.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using ELBELIA.Alta;

namespace ELBELIA.Plugins.Services
{
    public interface IQuadViewProvider : ICleanup, IDisposable
    {
        // The program's providers give the async forms, older ones the others; each form falls back on its pair.
        IReadOnlyList<IQuadView> QuadViews => GetQuadViews().GetAwaiter().GetResult();

        /// <summary>
        /// QuadViews and GetQuadViews default to each other, so a provider that overrides neither
        /// recurses until the stack overflows.
        /// </summary>
        Task<IReadOnlyList<IQuadView>> GetQuadViews() => Task.FromResult(QuadViews);

        Task OnPreviewLoadQuadSetup(QuadSetup quadSetup, bool isDefault)
        {
            OnPreviewLoadQuadSetup(quadSetup, isDefault, null);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Cleanup routes to Dispose, whose default does nothing, so a provider holding resources
        /// overrides Dispose.
        /// </summary>
        void ICleanup.Cleanup() => Dispose();

        void IDisposable.Dispose() { }

        /// <summary>
        /// This blocks on the async overload, whose default calls back here with a null service
        /// provider, so one of the pair must be overridden.
        /// </summary>
        void OnPreviewLoadQuadSetup(QuadSetup quadSetup, bool isDefault, IApplicationServiceProvider serviceProvider) => OnPreviewLoadQuadSetup(quadSetup, isDefault).GetAwaiter().GetResult();
        void OnLoadQuadScreen(IQuadViewHost<IQuadView> host) { }
        void OnPreviewRequestQuadViews(IApplicationServiceProvider serviceProvider) { }
    }
}
