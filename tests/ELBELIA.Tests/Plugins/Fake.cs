using System.Reflection;

namespace ELBELIA.Tests.Plugins;

/// <summary>
/// Stands in for an interface: answers through Answer when it gives a value, else null, zero or
/// false; records the names of the calls.
/// </summary>
public class Fake<T> : DispatchProxy where T : class
{
    public Func<MethodInfo, object[], object> Answer { get; set; } = (_, _) => null;

    public List<string> Calls { get; } = new();

    public static T Create(Func<MethodInfo, object[], object> answer = null)
    {
        var instance = DispatchProxy.Create<T, Fake<T>>();
        if (answer != null) ((Fake<T>)(object)instance).Answer = answer;
        return instance;
    }

    public static Fake<T> Of(T instance) => (Fake<T>)(object)instance;

    protected override object Invoke(MethodInfo method, object[] args)
    {
        lock (Calls) Calls.Add(method.Name);
        var answer = Answer(method, args);
        if (answer != null) return answer;
        if (method.ReturnType == typeof(Task)) return Task.CompletedTask;
        return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
    }
}
