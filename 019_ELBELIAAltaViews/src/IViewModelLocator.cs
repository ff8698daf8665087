/*
 * Declares a locator that binds view-model types to implementations, resolves them (optionally as
 * new instances) and returns each one's ViewContext.
 */
using System;

using GalaSoft.MvvmLight;

namespace ELBELIA.Alta.Views
{
    public interface IViewModelLocator
    {
        /// <summary>
        /// T1 must be a class that implements T.
        /// </summary>
        void Bind<T, T1>() where T : ICleanup where T1 : class, ICleanup, T;

        T GetFromKernel<T>(ViewContext context, bool newInstance = true, Func<T, ViewContext> onCreateAction = null)
            where T : ICleanup;

        ICleanup GetFromKernel(Type viewModelType, ViewContext context, bool newInstance = true,
            Func<ICleanup, ViewContext> onCreateAction = null);

        ViewContext GetViewContext(ICleanup viewModel);
    }
}
