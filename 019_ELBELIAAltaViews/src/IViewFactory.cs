/*
 * Declares how views are obtained, by generic type or by runtime Type.
 */
using System;

namespace ELBELIA.Alta.Views
{
    public interface IViewFactory
    {
        IView GetView<T>() where T : IView;

        IView GetView(Type viewType);

        IWindowView GetWindowView<T>() where T : IWindowView;
    }
}
