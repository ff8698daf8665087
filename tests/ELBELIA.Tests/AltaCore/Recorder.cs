using System.Reflection;

namespace ELBELIA.Tests.AltaCore;

/// <summary>
/// Stands in for an interface: records each call and answers null, zero or false.
/// </summary>
public class Recorder<T> : DispatchProxy where T : class
{
    public List<(string Name, object[] Args)> Calls { get; } = new();

    public static Recorder<T> Create(out T instance)
    {
        instance = DispatchProxy.Create<T, Recorder<T>>();
        return (Recorder<T>)(object)instance;
    }

    public IEnumerable<object[]> CallsTo(string name) => Calls.Where(c => c.Name == name).Select(c => c.Args);

    protected override object Invoke(MethodInfo method, object[] args)
    {
        Calls.Add((method.Name, args));
        return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
    }
}
