// Stand-in for Ninject's fluent binding syntax (Ninject.Syntax), with the members this suite calls.
using System;
using Ninject.Activation;

namespace Ninject.Syntax
{
    public interface IBindingRoot
    {
        IBindingToSyntax<T> Bind<T>();
        void Unbind<T>();
        IBindingToSyntax<T> Rebind<T>();
    }

    public interface IBindingInNamedWithOrOnSyntax<T>
    {
        IBindingInNamedWithOrOnSyntax<T> InSingletonScope();
        IBindingInNamedWithOrOnSyntax<T> InTransientScope();
    }

    public interface IBindingWhenInNamedWithOrOnSyntax<T> : IBindingInNamedWithOrOnSyntax<T>
    {
    }

    public interface IBindingToSyntax<T>
    {
        IBindingWhenInNamedWithOrOnSyntax<TImplementation> To<TImplementation>() where TImplementation : T;
        IBindingWhenInNamedWithOrOnSyntax<T> ToSelf();
        IBindingWhenInNamedWithOrOnSyntax<T> ToMethod(Func<IContext, T> method);
        IBindingWhenInNamedWithOrOnSyntax<TImplementation> ToMethod<TImplementation>(Func<IContext, TImplementation> method) where TImplementation : T;
        IBindingWhenInNamedWithOrOnSyntax<T> ToConstant(T value);
    }

    internal sealed class BindingBuilder<T> : IBindingToSyntax<T>, IBindingWhenInNamedWithOrOnSyntax<T>
    {
        private readonly Binding _binding;

        public BindingBuilder(Binding binding)
        {
            _binding = binding;
        }

        public IBindingWhenInNamedWithOrOnSyntax<TImplementation> To<TImplementation>() where TImplementation : T
        {
            _binding.Implementation = typeof(TImplementation);
            return new BindingBuilder<TImplementation>(_binding);
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> ToSelf()
        {
            _binding.Implementation = typeof(T);
            return this;
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> ToMethod(Func<IContext, T> method)
        {
            _binding.Method = c => method(c);
            return this;
        }

        public IBindingWhenInNamedWithOrOnSyntax<TImplementation> ToMethod<TImplementation>(Func<IContext, TImplementation> method) where TImplementation : T
        {
            _binding.Method = c => method(c);
            return new BindingBuilder<TImplementation>(_binding);
        }

        /// <summary>
        /// Ninject's ToConstant also gives the binding singleton scope; here the scope flag is left
        /// as it is, and Activate returns the constant without recording it, so the kernel's
        /// Dispose never disposes it.
        /// </summary>
        public IBindingWhenInNamedWithOrOnSyntax<T> ToConstant(T value)
        {
            _binding.Constant = value;
            _binding.HasConstant = true;
            return this;
        }

        public IBindingInNamedWithOrOnSyntax<T> InSingletonScope()
        {
            _binding.Singleton = true;
            return this;
        }

        public IBindingInNamedWithOrOnSyntax<T> InTransientScope()
        {
            _binding.Singleton = false;
            return this;
        }
    }
}
