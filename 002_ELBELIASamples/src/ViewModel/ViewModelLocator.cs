/*
 * Holds the single view-model locator. It hands out view models from the kernel, stores each one
 * under a key of view context, token and type, and cleans them up when a view context is released.
 * ViewContextHub's cleaning event drives CleanUpContext: the Application context clears the whole
 * store, while any other context clears only its matching keys, plus Any-context entries when the
 * context is CleanOnMain. Key equality treats ViewContext.Any as a wildcard for context and token,
 * so such keys match on type alone.
 */
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;

using System;
using Ninject;
using ELBELIA.Alta.Views;

namespace ELBELIA.Samples.ViewModel
{
    public partial class ViewModelLocator : IDisposable, IViewModelLocator
    {
        /// <summary>
        /// Set by the constructor; while it is non-null, any further construction throws.
        /// </summary>
        private static ViewModelLocator _instance;
        /// <summary>
        /// Maps an interface type to an implementation type; Bind keeps the first mapping for each
        /// interface and ignores later ones.
        /// </summary>
        private readonly Dictionary<Type, Type> _mappings = new Dictionary<Type, Type>();
        /// <summary>
        /// Stores created view models by context, token and type; they are cleaned up and removed
        /// per context.
        /// </summary>
        private readonly Dictionary<ViewModelKey, ICleanup> _viewModels = new Dictionary<ViewModelKey, ICleanup>();

        public ViewModelLocator()
        {
            if (_instance != null)
            {
                throw new InvalidOperationException("Only 1 ViewModelLocator class is allowed to be constructed at a time");
            }
            _instance = this;

            // Hooks this locator into context release so that view models are cleaned when their
            // context is cleaned.
            ViewContextHub.ViewContextCleaning += WhenViewContextIsCleaning;
        }

        public static ViewModelLocator Instance => _instance;

        #region View Models

        public MainViewModel Main => GetFromKernel<MainViewModel>(ViewContext.Application, false);
        public SampleViewModel SampleViewModel => GetFromKernel<SampleViewModel>(ViewContext.Application, false);

        #endregion
        
        public void Dispose()
        {
            Cleanup();
            Kernel.Dispose();
        }

        public void Bind<T, T1>() where T : ICleanup where T1 : class, T, ICleanup
        {
            if(_mappings.ContainsKey(typeof(T)))
            {
                return;
            }
            _mappings.Add(typeof(T), typeof(T1));
        }

        public T GetFromKernel<T>(ViewContext context, bool newInstance = true, Func<T, ViewContext> onCreateAction = null) where T : ICleanup
        {
            // Adapts the typed callback to the untyped overload by casting the ICleanup back to T.
            Func<ICleanup, ViewContext> innerOnCreateAction = null;
            if (onCreateAction != null)
                innerOnCreateAction = vm => onCreateAction((T)vm);

            return (T)GetFromKernel(typeof(T), context, newInstance, innerOnCreateAction);
        }

        public ViewContext GetViewContext(ICleanup viewModel)
        {
            if (viewModel == null)
                return null;

            if (_viewModels == null)
                return null;
            // Linear search by value: the first entry whose view model equals the argument
            // supplies its context, and if none matches the result is null.
            foreach (KeyValuePair<ViewModelKey, ICleanup> kvp in _viewModels)
            {
                if (kvp.Value.Equals(viewModel))
                    return kvp.Key.Context;
            }
            return null;
        }

        public static void Cleanup()
        {
            foreach (var viewModel in Instance._viewModels.Values)
            {
                // Null entries are skipped.
                viewModel?.Cleanup();
            }

            Instance._viewModels.Clear();

            if (Kernel != null)
                Kernel.Dispose();
        }

        void CleanSpecificContext(ViewContext viewContext)
        {
            List<ViewModelKey> keysToRemove = new List<ViewModelKey>();

            // Matching keys are gathered first and removed afterwards, because removing from a
            // Dictionary while enumerating it throws InvalidOperationException.
            foreach (var key in _viewModels.Keys.Where(key => key.Context == viewContext))
            {
                _viewModels[key].Cleanup();
                keysToRemove.Add(key);
            }

            foreach (ViewModelKey key in keysToRemove)
            {
                _viewModels.Remove(key);
            }
        }

        void CleanUpContext(ViewContext viewContext)
        {
            // The Application context cleans and removes every stored view model, whatever its
            // context.
            if (viewContext == ViewContext.Application)
            {
                foreach (ICleanup viewModel in _viewModels.Values)
                    viewModel.Cleanup();

                _viewModels.Clear();
            }
            else
            {
                // CleanOnMain also releases view models stored under ViewContext.Any, before
                // releasing its own.
                if (viewContext == ViewContext.CleanOnMain)
                    CleanSpecificContext(ViewContext.Any);

                CleanSpecificContext(viewContext);
            }
        }

        void WhenViewContextIsCleaning(object sender, ViewContext viewContext)
        {
            CleanUpContext(viewContext);
        }

        private class ViewModelKey
        {
            readonly ViewContext _context;
            readonly Guid _token;
            readonly Type _type;

            public ViewModelKey(ViewContext context, Guid token, Type type)
            {
                if (type == null)
                    throw new ArgumentNullException(nameof(type));

                _context = context;
                _token = token;
                _type = type;
            }

            public ViewContext Context => _context;

            /// <summary>
            /// Keys with the Any context hash by type alone. Other keys combine context, token and
            /// type with the multiplier 397, and unchecked lets the overflow wrap instead of
            /// throwing.
            /// </summary>
            public override int GetHashCode()
            {
                if (_context == ViewContext.Any)
                    return _type.GetHashCode();

                // Returns a distinct int that use all the properties
                unchecked
                {
                    int hashCode = _context.GetHashCode();
                    hashCode = (hashCode * 397) ^ _token.GetHashCode();
                    hashCode = (hashCode * 397) ^ (_type != null ? _type.GetHashCode() : 0);
                    return hashCode;
                }
            }

            public static bool operator ==(ViewModelKey left, ViewModelKey right)
            {
                // The static object.Equals handles null on either side, then calls the override.
                return Equals(left, right);
            }

            public static bool operator !=(ViewModelKey left, ViewModelKey right)
            {
                return !Equals(left, right);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != GetType()) return false;
                return Equals((ViewModelKey)obj);
            }

            public override string ToString()
            {
                return $"{_context}, {_type} -- {_token}";
            }

            /// <summary>
            /// Types must match first. After that, Any on either side matches regardless of token,
            /// the same context requires the same token, and two different non-Any contexts never
            /// match. For example, a key with context Any equals a key of the same type with any
            /// other context and token.
            /// </summary>
            bool Equals(ViewModelKey other)
            {
                if (_type != other._type)
                    return false;

                if (_context == ViewContext.Any || other.Context == ViewContext.Any)
                    return true;

                if (_context == other.Context)
                    return _token.Equals(other._token);

                return false;
            }
        }
    }
}
