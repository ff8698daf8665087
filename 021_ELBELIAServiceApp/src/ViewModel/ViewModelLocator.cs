/*
 * Hands out view models from a static Ninject kernel and stores each one under a key of view
 * context, instance token and concrete type, so later requests reuse it. With newInstance false
 * the token is Guid.Empty, so repeated requests for a context and type return the same object.
 * With newInstance true a fresh Guid builds a new object each time outside the Any context. Bind
 * maps a requested type to the concrete type to build. When ViewContextHub raises
 * ViewContextCleaning, that context's view models get Cleanup and are dropped, and the Application
 * context drops them all.
 */
using GalaSoft.MvvmLight;
using ELBELIA.ServiceApp.Ninject;
using jsa = ELBELIA.Alta.Views;
using Ninject;
using Ninject.Modules;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ELBELIA.ServiceApp.ViewModel
{
	public class ViewModelLocator : IDisposable, ELBELIA.Alta.Views.IViewModelLocator
	{
		// Common VM Imports
		public MainViewModel Main { get { return GetFromKernel<MainViewModel>(jsa.ViewContext.Application, false); } }

		#region VM Properties

		//Project 1 VM's and container property
		public SampleViewModel SampleViewModel { get { return GetFromKernel<SampleViewModel>(jsa.ViewContext.Application, false); } }

		#endregion

		#region Kernel Setup and VM Construction & Management

		/// <summary>
		/// Maps a requested type to the concrete type; Bind ignores a second mapping for the same
		/// type, so the first one stays.
		/// </summary>
		private readonly Dictionary<Type, Type> _mappings = new Dictionary<Type, Type>();

		// Held references to the View Models that are open for clean up reasons
		private readonly Dictionary<ViewModelKey, ICleanup> _viewModels = new Dictionary<ViewModelKey, ICleanup>();

		/// <summary>
		/// The kernel is built once per process from MainModule and shared by every locator
		/// instance.
		/// </summary>
		static ViewModelLocator()
		{
			INinjectModule[] modules = new INinjectModule[]
			{
				new MainModule()
			};
			Kernel = new StandardKernel(modules);
		}

		public ViewModelLocator()
		{
			// Nothing in this class resets Instance, so a second construction in the same process
			// throws even after Dispose.
			if (Instance != null)
			{
				throw new InvalidOperationException("Only 1 ViewModelLocator class is allowed to be constructed at a time");
			}

			Instance = this;

			jsa.ViewContextHub.ViewContextCleaning += WhenViewContextIsCleaning;
		}

		public static ViewModelLocator Instance { get; private set; }

		public void Dispose()
		{
			// On dispose, dispose the kernel
			Cleanup();
			Kernel.Dispose();
		}

		public static IKernel Kernel { get; }

		public void Bind<T, T1>()
			where T : ICleanup
			where T1 : class, ICleanup, T
		{
			if (_mappings.ContainsKey(typeof(T))) return;
			_mappings.Add(typeof(T), typeof(T1));
		}

		public T GetFromKernel<T>(
			jsa.ViewContext context, bool newInstance = true,
			Func<T,
			jsa.ViewContext> onCreateAction = null)
			where T : ICleanup
		{
			// Wraps the typed callback so the non-generic overload can call it with an ICleanup; a
			// null callback stays null.
			Func<ICleanup, jsa.ViewContext> action = onCreateAction == null ? (Func<ICleanup, jsa.ViewContext>)null : vm => onCreateAction((T)vm);
			return (T)GetFromKernel(typeof(T), context, newInstance, action);
		}

		public ICleanup GetFromKernel(
			Type viewModelType,
			jsa.ViewContext context, bool newInstance = true,
			Func<ICleanup, jsa.ViewContext> onCreateAction = null)
		{
			// Guid.Empty for shared requests means the same context and type always build an equal
			// key, so Main and SampleViewModel are each created once in the Application context.
			Guid token = newInstance ? Guid.NewGuid() : Guid.Empty;
			Type actualType = _mappings.ContainsKey(viewModelType) ? _mappings[viewModelType] : viewModelType;
			ViewModelKey key = new ViewModelKey(context, token, actualType);
			// The dictionary lookup uses GetHashCode, which mixes context, token and type for a
			// non-Any key, so here only an exact match is found.
			if (_viewModels.ContainsKey(key)) return _viewModels[key];

			// If the Any context is requested try to find one that matches

			if (context == jsa.ViewContext.Any)
			{
				// The linear scan uses Equals, which lets Any match every context and ignores the
				// token, so the first stored view model of the same concrete type is returned.
				foreach (KeyValuePair<ViewModelKey, ICleanup> viewModel in _viewModels)
				{
					if (!viewModel.Key.Equals(key))
					{
						continue;
					}

					return viewModel.Value;
				}
			}

			// Create the view model using ninject
			ICleanup vm = (ICleanup)Kernel.Get(actualType);

			// If Any type is passed into this method a context must be pass in during the on create method.
			if (context == jsa.ViewContext.Any)
			{
				// With Any, the stored key takes the context returned by onCreateAction, so the
				// view model is later cleaned with that context.
				if (onCreateAction == null)
				{
					throw new InvalidOperationException("If the ANY context is being used it must provide an on create action that returns the default view context.  The context is not assumed.");
				}

				// Apply the key with new information
				key = new ViewModelKey(onCreateAction(vm), token, actualType);
			}

			// For a concrete context the callback still runs once on the new view model, and its
			// return value is ignored.
			if (context != jsa.ViewContext.Any) onCreateAction?.Invoke(vm);
			_viewModels.Add(key, vm);

			return vm;
		}

		public jsa.ViewContext GetViewContext(ICleanup viewModel)
		{
			// Returns the context of the first stored entry whose value Equals the view model, or
			// null if none is held.
			if (viewModel == null) return null;
			if (_viewModels == null) return null;

			foreach (KeyValuePair<ViewModelKey, ICleanup> viewModelKeyPair in _viewModels)
			{
				if (!viewModelKeyPair.Value.Equals(viewModel)) continue;

				return viewModelKeyPair.Key.Context;
			}

			return null;
		}

		/// <summary>
		/// Being static, it works through Instance and fails if no locator has been constructed.
		/// </summary>
		public static void Cleanup()
		{
			// Call cleanup on all view models
			foreach (ICleanup vm in Instance._viewModels.Values)
			{
				vm?.Cleanup();
			}

			// Clear the hash now that they are clean
			Instance._viewModels.Clear();

			if (Kernel != null)
			{
				Kernel.Dispose();
			}
		}

		#endregion

		#region Manual content management

		private void CleanSpecificContext(jsa.ViewContext viewContext)
		{
			// Keys are collected first and removed after the loop, because removing from a
			// dictionary while enumerating its keys would throw.
			List<ViewModelKey> keysToRemove = new List<ViewModelKey>();
			foreach (ViewModelKey key in _viewModels.Keys.Where(key => key.Context == viewContext))
			{
				_viewModels[key].Cleanup();
				keysToRemove.Add(key);
			}

			foreach (ViewModelKey key in keysToRemove)
			{
				_viewModels.Remove(key);
			}
		}

		private void CleanUpContext(jsa.ViewContext viewContext)
		{
			// If the handler is clearing out the application context then we will clear out everything
			// no matter what the sender says
			if (viewContext == jsa.ViewContext.Application)
			{
				// The Application context cleans every stored view model, whatever context it was
				// stored under.
				foreach (ICleanup vm in _viewModels.Values)
				{
					vm.Cleanup();
				}
				_viewModels.Clear();
			}
			else
			{
				if (viewContext == jsa.ViewContext.CleanOnMain)
				{
					// CleanOnMain first cleans the entries stored under Any, then those stored
					// under CleanOnMain itself.
					CleanSpecificContext(jsa.ViewContext.Any);
				}

				// In this case we take care of the specific cleaning
				CleanSpecificContext(viewContext);
			}

		}

		private void WhenViewContextIsCleaning(object sender, jsa.ViewContext viewContext)
		{
			CleanUpContext(viewContext);
		}
		#endregion

		/// <summary>
		/// In Equals an Any context matches any context and any token of the same type, while its
		/// hash is the type's hash alone.
		/// </summary>
		private class ViewModelKey
		{
			private readonly Guid _token;
			private readonly Type _type;

			public ViewModelKey(
				jsa.ViewContext context,
				Guid token,
				Type type)
			{
				Context = context;
				_token = token;
				// A null type is rejected, so _type is never null after construction.
				_type = type ?? throw new ArgumentNullException(nameof(type));
			}

			public jsa.ViewContext Context { get; }

			public override int GetHashCode()
			{
				if (Context == jsa.ViewContext.Any)
				{
					// ReSharper disable once NonReadonlyMemberInGetHashCode
					return _type.GetHashCode();
				}

				// unchecked lets the multiply wrap on overflow instead of throwing.
				unchecked
				{
					int hashCode = Context.GetHashCode();
					// ReSharper disable NonReadonlyFieldInGetHashCode
					hashCode = (hashCode * 397) ^ _token.GetHashCode();
					hashCode = (hashCode * 397) ^ (_type != null ? _type.GetHashCode() : 0);
					// ReSharper restore NonReadonlyFieldInGetHashCode
					return hashCode;
				}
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

				// The exact runtime type must match, so an instance of a subclass never equals a
				// key.
				if (obj.GetType() != this.GetType())
				{
					return false;
				}

				return Equals((ViewModelKey)obj);
			}

			public override string ToString()
			{
				return $"{Context}, {_type} -- {_token}";
			}


			private bool Equals(ViewModelKey other)
			{
				// Both are different types, they faild
				if (_type != other._type)
				{
					return false;
				}

				// If either side is Any, keys of the same type are equal whatever their tokens, so
				// (Any, new Guid, T) equals (Application, Empty, T).
				if (Context == jsa.ViewContext.Any || other.Context == jsa.ViewContext.Any)
				{
					return true;
				}

				if (Context == other.Context)
				{
					// In the same concrete context keys are equal only when their tokens match, so
					// Guid.Empty keys are shared and fresh Guids are not.
					return _token.Equals(other._token);
				}

				return false;
			}
		}
	}
}
