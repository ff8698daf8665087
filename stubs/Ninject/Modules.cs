// Stand-in for Ninject's modules (Ninject.Modules), activation context and parameters, with the members this suite calls.
using System;
using System.Collections.Generic;
using Ninject.Parameters;
using Ninject.Syntax;

namespace Ninject.Modules
{
    public interface INinjectModule
    {
        string Name { get; }
        void OnLoad(IKernel kernel);
        void OnUnload(IKernel kernel);
    }

    public abstract class NinjectModule : INinjectModule, IBindingRoot, IDisposable
    {
        public IKernel Kernel { get; private set; }

        public virtual string Name => GetType().FullName;

        public abstract void Load();

        public virtual void Unload()
        {
        }

        public void OnLoad(IKernel kernel)
        {
            Kernel = kernel;
            Load();
        }

        /// <summary>
        /// The bindings this module made stay in the kernel, whereas Ninject's OnUnload removes
        /// every binding the module added.
        /// </summary>
        public void OnUnload(IKernel kernel)
        {
            Unload();
            Dispose();
            Kernel = null;
        }

        public IBindingToSyntax<T> Bind<T>() => Kernel.Bind<T>();

        public void Unbind<T>() => Kernel.Unbind<T>();

        public IBindingToSyntax<T> Rebind<T>() => Kernel.Rebind<T>();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public virtual void Dispose(bool disposing)
        {
        }
    }
}

namespace Ninject.Activation
{
    public interface IContext
    {
        IKernel Kernel { get; }
        Type Service { get; }
        ICollection<IParameter> Parameters { get; }
        IRequest Request { get; }
    }

    public interface IRequest
    {
        IRequest ParentRequest { get; }
        Type Service { get; }
    }
}

namespace Ninject.Parameters
{
    public interface IParameter
    {
        string Name { get; }
    }

    public class ConstructorArgument : IParameter
    {
        public ConstructorArgument(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }
    }
}
