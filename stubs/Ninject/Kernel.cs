// Stand-in for Ninject's kernel: bindings, scopes and constructor injection, with the members this suite calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ninject.Activation;
using Ninject.Modules;
using Ninject.Parameters;
using Ninject.Syntax;

namespace Ninject
{
    public interface IResolutionRoot
    {
        object Get(Type service, params IParameter[] parameters);
        IEnumerable<object> GetAll(Type service, params IParameter[] parameters);
        bool CanResolve(Type service);
    }

    public interface IKernel : IResolutionRoot, IBindingRoot, IDisposable
    {
        void Load(IEnumerable<INinjectModule> modules);
    }

    public class ActivationException : Exception
    {
        public ActivationException(string message) : base(message) { }
    }

    public static class ResolutionExtensions
    {
        public static T Get<T>(this IResolutionRoot root, params IParameter[] parameters) => (T)root.Get(typeof(T), parameters);

        public static IEnumerable<T> GetAll<T>(this IResolutionRoot root, params IParameter[] parameters) => root.GetAll(typeof(T), parameters).Cast<T>();

        public static T TryGet<T>(this IResolutionRoot root, params IParameter[] parameters) => root.CanResolve(typeof(T)) ? root.Get<T>(parameters) : default;
    }

    public class StandardKernel : IKernel
    {
        private readonly Dictionary<Type, List<Binding>> _bindings = new Dictionary<Type, List<Binding>>();
        private readonly List<INinjectModule> _modules = new List<INinjectModule>();
        private readonly List<object> _singletons = new List<object>();
        private readonly object _sync = new object();

        public StandardKernel(params INinjectModule[] modules)
        {
            Load(modules);
        }

        public void Load(IEnumerable<INinjectModule> modules)
        {
            foreach (var module in modules)
            {
                _modules.Add(module);
                module.OnLoad(this);
            }
        }

        public IBindingToSyntax<T> Bind<T>()
        {
            var binding = new Binding(typeof(T));
            lock (_sync)
            {
                if (!_bindings.TryGetValue(typeof(T), out var list))
                    _bindings[typeof(T)] = list = new List<Binding>();
                list.Add(binding);
            }
            return new BindingBuilder<T>(binding);
        }

        public void Unbind<T>()
        {
            lock (_sync)
                _bindings.Remove(typeof(T));
        }

        public IBindingToSyntax<T> Rebind<T>()
        {
            Unbind<T>();
            return Bind<T>();
        }

        public bool CanResolve(Type service)
        {
            lock (_sync)
                if (_bindings.ContainsKey(service))
                    return true;
            return IsSelfBindable(service);
        }

        public object Get(Type service, params IParameter[] parameters) => Get(service, null, parameters);

        private object Get(Type service, IRequest parentRequest, IParameter[] parameters)
        {
            var request = new Request(service, parentRequest);
            Binding binding;
            // With several bindings for one service, this takes the first one added, where Ninject
            // throws an ActivationException because more than one binding matches.
            lock (_sync)
                binding = _bindings.TryGetValue(service, out var list) && list.Count > 0 ? list[0] : null;
            if (binding != null)
                return Resolve(binding, request, parameters);
            if (IsSelfBindable(service))
                return Create(service, request, parameters);
            throw new ActivationException($"Error activating {service.Name}: no matching bindings are available, and the type is not self-bindable.");
        }

        public IEnumerable<object> GetAll(Type service, params IParameter[] parameters)
        {
            List<Binding> list;
            lock (_sync)
                list = _bindings.TryGetValue(service, out var found) ? found.ToList() : new List<Binding>();
            // Every binding is resolved before GetAll returns, while Ninject's GetAll yields its
            // instances lazily as the sequence is enumerated.
            return list.Select(b => Resolve(b, new Request(service, null), parameters)).ToList();
        }

        private object Resolve(Binding binding, IRequest request, IParameter[] parameters)
        {
            if (binding.Singleton)
            {
                lock (binding)
                {
                    if (!binding.HasInstance)
                    {
                        binding.Instance = Activate(binding, request, parameters);
                        binding.HasInstance = true;
                        lock (_sync)
                            _singletons.Add(binding.Instance);
                    }
                    return binding.Instance;
                }
            }
            return Activate(binding, request, parameters);
        }

        private object Activate(Binding binding, IRequest request, IParameter[] parameters)
        {
            if (binding.HasConstant)
                return binding.Constant;
            if (binding.Method != null)
                return binding.Method(new Context(this, binding.Service, request, parameters));
            return Create(binding.Implementation ?? binding.Service, request, parameters);
        }

        private static bool IsSelfBindable(Type type) =>
            type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && type != typeof(string);

        private object Create(Type type, IRequest request, IParameter[] parameters)
        {
            // Ninject's rule: the public constructor with the most parameters that can all be resolved.
            var constructors = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length);
            // Unlike Ninject, an [Inject] attribute on a constructor is not looked at, and of two
            // usable constructors with the same number of parameters the first one reflection
            // lists is taken, where Ninject throws for the tie.
            foreach (var constructor in constructors)
            {
                var args = new List<object>();
                var ok = true;
                foreach (var parameter in constructor.GetParameters())
                {
                    var given = parameters?.OfType<ConstructorArgument>().FirstOrDefault(p => p.Name == parameter.Name);
                    // Each dependency is resolved by recursion with no check for a cycle, so two
                    // types whose constructors need each other overflow the stack, where Ninject
                    // throws an ActivationException naming the cyclical dependency.
                    if (given != null)
                        args.Add(given.Value);
                    else if (CanResolve(parameter.ParameterType))
                        args.Add(Get(parameter.ParameterType, request, null));
                    else if (parameter.HasDefaultValue)
                        args.Add(parameter.DefaultValue);
                    else
                    {
                        ok = false;
                        break;
                    }
                }
                if (ok)
                {
                    // A constructor's exception comes out as an ActivationException carrying only
                    // the inner message, whereas Ninject lets the original exception reach the
                    // caller.
                    try
                    {
                        return constructor.Invoke(args.ToArray());
                    }
                    catch (TargetInvocationException e) when (e.InnerException != null)
                    {
                        throw new ActivationException($"Error activating {type.Name}: {e.InnerException.Message}");
                    }
                }
            }
            throw new ActivationException($"Error activating {type.Name}: no constructor whose parameters can all be resolved.");
        }

        public void Dispose()
        {
            foreach (var module in Enumerable.Reverse(_modules))
                module.OnUnload(this);
            _modules.Clear();
            List<object> singletons;
            lock (_sync)
            {
                singletons = Enumerable.Reverse(_singletons).ToList();
                _singletons.Clear();
                _bindings.Clear();
            }
            foreach (var disposable in singletons.OfType<IDisposable>())
                disposable.Dispose();
        }

        private sealed class Context : IContext
        {
            public Context(IKernel kernel, Type service, IRequest request, IParameter[] parameters)
            {
                Kernel = kernel;
                Service = service;
                Request = request;
                Parameters = parameters;
            }

            public IKernel Kernel { get; }

            public Type Service { get; }

            public ICollection<IParameter> Parameters { get; }

            public IRequest Request { get; }
        }

        /// <summary>One service asked for, and the request whose constructor asked for it.</summary>
        private sealed class Request : IRequest
        {
            public Request(Type service, IRequest parentRequest)
            {
                Service = service;
                ParentRequest = parentRequest;
            }

            public Type Service { get; }

            public IRequest ParentRequest { get; }
        }
    }

    internal sealed class Binding
    {
        public Binding(Type service)
        {
            Service = service;
        }

        public Type Service { get; }
        public Type Implementation { get; set; }
        public Func<IContext, object> Method { get; set; }
        public object Constant { get; set; }
        public bool HasConstant { get; set; }
        public bool Singleton { get; set; }
        public object Instance { get; set; }
        public bool HasInstance { get; set; }
    }
}
