// Stands in for the generated DorneBex.Mvvm.JsMvvmCompositionRoot of the maker's MVVM library: registers the library's services.
using CommunityToolkit.Mvvm.Messaging;
using DorneBex.Mvvm.Notification;
using DorneBex.Mvvm.ViewModel;
using Microsoft.Extensions.DependencyInjection;

namespace DorneBex.Mvvm
{
    public static class JsMvvmCompositionRoot
    {
        public static IServiceCollection Compose(IServiceCollection services)
        {
            services.AddSingleton<IMessenger>(WeakReferenceMessenger.Default);
            services.AddTransient<ProgressViewModel>();
            services.AddTransient<SimpleNoteViewModel>();
            services.AddTransient<BannerViewModel>();
            services.AddTransient<ToastHistoryPanelViewModel>();
            services.AddTransient<UserNotificationViewModel>();
            return services;
        }
    }
}
