/*
 * Shows the app version and host environment on the about screen, and runs a command that opens
 * license selection. If no account is active, the command shows a warning toast and opens account
 * details instead.
 */
#nullable enable
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ELBELIA.Alta.Properties;
using DorneBex.Core;
using DorneBex.Licensing.Subscription.Interfaces;
using DorneBex.Mvvm.ViewModel;
using ELBELIA.Alta.ViewModels.Licensing;
using Microsoft.Extensions.Hosting;
using System;
using System.Reflection;
using System.Threading.Tasks;


namespace ELBELIA.Alta.ViewModels
{
	[Injectable(InjectAs.Transient)]
	public sealed partial class AboutScreenViewModel : ViewModelBase
	{
		private readonly IAccountManager _accountManager;
		private readonly IHostEnvironment _hostEnvironment;

		public AboutScreenViewModel(
			IAccountManager accountManager,
			IHostEnvironment hostEnvironment)
		{
			_accountManager = accountManager;
			_hostEnvironment = hostEnvironment;
		}

		/// <summary>
		/// Reads the executing assembly's informational version attribute on every get, with no
		/// caching.
		/// </summary>
		public string Version => Assembly.GetExecutingAssembly().GetInformationalVersion();

		public string EnvironmentName => _hostEnvironment.EnvironmentName;

		/// <summary>
		/// True for any environment name other than Production, for example Development or Staging.
		/// </summary>
		public bool IsNonProduction => _hostEnvironment.IsProduction() == false;

		[RelayCommand]
		private async Task LicenseInfo()
		{
			// With no active account, license selection is never opened: the user gets the warning
			// and the account details screen.
			if (_accountManager.ActiveAccount is null)
			{
				ToastNotificationPost.SendWarning(
					Resource.AboutScreenViewModel_SignInOrSelectAccountToastMessageText);

				var accountDetails = new AccountDetailsMessage();
                await accountDetails.Show();
				return;
			}

			var selectLicense = new SelectLicenseMessage();
			await selectLicense.Show();
		}
	} // End of: public sealed class AboutScreenViewModel
} // End of: namespace HM.Alta.ViewModels
