/*
 * Caches view models resolved from a static Ninject kernel and hands the same instance back for
 * matching requests. Bind records an interface-to-concrete type mapping. GetFromKernel builds a
 * key of view context, token and mapped type, then returns the cached model or resolves, registers
 * and returns a new one. Keys treat the Any context as a wildcard on type. When ViewContextHub
 * raises ViewContextCleaning, models stored under that context are cleaned up and dropped, and the
 * Application context drops all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using ELBELIA.Alta.Views;
using ELBELIA.PluginManager.ViewModels;
using Ninject;

namespace ELBELIA.PluginManager.ViewModel
{
	public class ViewModelLocator : IDisposable, IViewModelLocator
	{
		private static ViewModelLocator _instance;
		private readonly Dictionary<Type, Type> _mappings = new Dictionary<Type, Type>();

		private readonly Dictionary<ViewModelKey, ICleanup> _viewModels = new Dictionary<ViewModelKey, ICleanup>();

		static ViewModelLocator()
		{
			//construct the kernel object.  This contains all of the dependency injection mappings.
			Kernel = new StandardKernel(new PluginManagerModule());
		}

		public ViewModelLocator()
		{
			// Only one instance may exist while _instance is set; a second construction throws
			// before subscribing to cleaning events.
			if (_instance != null)
			{
				throw new InvalidOperationException("Only 1 ViewModelLocator class is allowed to be constructed at a time");
			}
			_instance = this;
			ViewContextHub.ViewContextCleaning += WhenViewContextIsCleaning;
		}

		public static ViewModelLocator Instance => _instance;

		public static IKernel Kernel { get; private set; }

		public MainWindowViewModel Main => GetFromKernel<MainWindowViewModel>(ViewContext.Application, false);

		public void Dispose()
		{
			Kernel.Dispose();
		}

		public void Bind<T, T1>()
			where T : ICleanup 
			where T1 : class, T, ICleanup
		{
			// The first mapping for a type wins, and later Bind calls for the same T are ignored.
			if (_mappings.ContainsKey(typeof(T)))
			{
				return;
			}
			_mappings.Add(typeof(T), typeof(T1));
		}

		public T GetFromKernel<T>(ViewContext context, bool newInstance = true, Func<T, ViewContext> onCreateAction = null)
			where T : ICleanup
		{
			Func<ICleanup, ViewContext> newDelegate = null;
			if (onCreateAction != null)
			{
				newDelegate = delegate (ICleanup vm)
				{
					return onCreateAction((T) vm);
				};
			}

			return (T) GetFromKernel(typeof(T), context, newInstance, newDelegate);
		}

		public ICleanup GetFromKernel(Type viewModelType, ViewContext context, bool newInstance = true, Func<ICleanup, ViewContext> onCreateAction = null)
		{
			// A fresh Guid makes the key unique, so a new model is always resolved. Guid.Empty
			// lets every non-new request for the same context and type share one cached model, as
			// Main does for Application.
			var token = newInstance ? Guid.NewGuid() : Guid.Empty;
			var baseType = _mappings.ContainsKey(viewModelType) ? _mappings[viewModelType] : viewModelType;

			var key = new ViewModelKey(context, token, baseType);
			if (_viewModels.ContainsKey(key))
			{
				return _viewModels[key];
			}


			// A key with the Any context hashes by type alone, while stored keys hash with their
			// context and token, so the hashed lookup above cannot be relied on here. This scan
			// uses Equals, which matches any stored model of the same type.
			if (context == ViewContext.Any)
			{
				foreach (var pair in _viewModels)
				{
					if (pair.Key.Equals(key))
						return pair.Value;
				}
			}

			var factory = (ICleanup)Kernel.Get(baseType);

			//one more check to see if we are registering a viewmodel with an ANY context.  
			//If this is the case we're registering this viewmodel under its default context.

			if (context == ViewContext.Any)
			{
				if (onCreateAction == null)
				{
					throw new
						InvalidOperationException(
							"If the ANY context is being used it must provide an on create action that returns the default view context.  The context is not assumed.");
				}

				// The model is stored under the context returned by the action, keyed by
				// the mapped baseType.
				key = new ViewModelKey(onCreateAction(factory), token, baseType);
			}

			// Under Any the action has already run once above, so it runs twice before the model
			// is stored.
			if (onCreateAction != null)
			{
				onCreateAction(factory);
			}

			_viewModels.Add(key, factory);
			return factory;
		}

		public ViewContext GetViewContext(ICleanup viewModel)
		{
			if (viewModel == null)
				return null;

			if (_viewModels == null)
				return null;

			// Scans by value and returns the context of the first entry holding this model, or
			// null if there is none.
			foreach (var pair in _viewModels)
			{
				if (pair.Value.Equals(viewModel))
					return pair.Key.Context;
			}
			return null;
		}

		/// <summary>
		/// Requires a constructed instance, because Instance is dereferenced before the cache is
		/// cleaned and the kernel disposed.
		/// </summary>
		public static void Cleanup()
		{
			foreach (var viewModel in Instance._viewModels.Values)
			{
				if (viewModel != null)
					viewModel.Cleanup();
			}
			Instance._viewModels.Clear();

			if (Kernel != null)
				Kernel.Dispose();
		}

		private void CleanSpecificContext(ViewContext viewContext)
		{
			// Keys are removed after the loop because removing from a dictionary while enumerating
			// it throws.
			var keysToRemove = new List<ViewModelKey>();

			foreach (var key in _viewModels.Keys.Where(key => key.Context == viewContext))
			{
				_viewModels[key].Cleanup();
				keysToRemove.Add(key);
			}

			foreach (var key in keysToRemove)
			{
				_viewModels.Remove(key);
			}
		}

		private void CleanUpContext(ViewContext viewContext)
		{
			// Application cleans and drops every model, whatever its key's context.
			if (viewContext == ViewContext.Application)
			{
				foreach (var vm in _viewModels.Values)
				{
					vm.Cleanup();
				}
				_viewModels.Clear();
				return;
			}

			if (viewContext == ViewContext.CleanOnMain)
			{
				// CleanOnMain also clears entries keyed with Any before clearing its own entries.
				CleanSpecificContext(ViewContext.Any);
			}

			CleanSpecificContext(viewContext);
		}

		private void WhenViewContextIsCleaning(object sender, ViewContext viewContext)
		{
			CleanUpContext(viewContext);
		}

		private class ViewModelKey
		{
			private readonly ViewContext _context;
			private readonly Guid _token;
			private readonly Type _type;

			public ViewModelKey(ViewContext context, Guid token, Type type)
			{
				if (type == null)
				{
					throw new ArgumentNullException("type");
				}
				_context = context;
				_token = token;
				_type = type;
			}

			public ViewContext Context => _context;

			public override int GetHashCode()
			{
				// Any keys hash by type alone, so the hash does not depend on a context or token
				// that Equals ignores for them.
				if (_context == ViewContext.Any)
					return _type.GetHashCode();

				// Otherwise context, token and type are combined with the usual multiply-by-397
				// and XOR mix.
				return (((_context.GetHashCode() * 397) ^ _token.GetHashCode()) * 397) ^ (_type != null ? _type.GetHashCode() : 0);
			}

			public static bool operator ==(ViewModelKey left, ViewModelKey right)
			{
				return Equals(left, right);
			}

			public static bool operator !=(ViewModelKey left, ViewModelKey right)
			{
				return !Equals(left, right);
			}

			public override bool Equals(object obj)
			{
				if (ReferenceEquals(null, obj))
				{
					return false;
				}
				if (ReferenceEquals(this, obj))
				{
					return true;
				}
				if (obj.GetType() != GetType())
				{
					return false;
				}
				return Equals((ViewModelKey) obj);
			}

			public override string ToString()
			{
				return $"{_context}, {_type} -- {_token}";
			}

			private bool Equals(ViewModelKey other)
			{
				if (_type != other._type)
					return false;

				// Any on either side matches a key of the same type whatever its context and
				// token; otherwise context and token must both match.
				if (_context == ViewContext.Any || other.Context == ViewContext.Any)
					return true;

				if (_context == other.Context)
					return _token.Equals(other._token);

				return false;

			}

		}

	}
}
