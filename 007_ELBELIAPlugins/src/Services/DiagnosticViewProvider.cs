using System;
using ELBELIA.Alta.Views;

namespace ELBELIA.Plugins.Services
{
	/// <summary>
	/// Provides a view that can be used for diagnostics
	/// </summary>
	public abstract class DiagnosticViewProvider : IDiagnosticViewProvider, IDisposable
	{
		#region IDiagnosticViewProvider implementation

		/// <summary>
		/// When implemented in a derived class, gets the view.
		/// </summary>
		/// <value>The view.</value>
		public abstract IView View { get; }

		/// <summary>
		/// When implemented in an inheriting class, provides the icon for display.
		/// </summary>
		public abstract ButtonIcons Icon { get; }

		/// <summary>
		/// When implemented in an inheriting class, provides the name of the object for display.
		/// </summary>
		public abstract string DisplayName { get; }

		/// <summary>
		/// When implemented in an inheriting class, provides the sort order of the object for display.
		/// </summary>
		public abstract int SortOrder { get; }

		/// <summary>
		/// Unlike the other members, this one is writable, so hosts can switch advanced mode on and
		/// off at runtime.
		/// </summary>
		public abstract bool IsAdvancedEnabled { get; set; }

		/// <summary>
		/// When implemented in a derived class, cleans the up the provider
		/// </summary>
		public abstract void Cleanup();

		public void Dispose() => Cleanup();

		#endregion IDiagnosticViewProvider implementation
	}


}
