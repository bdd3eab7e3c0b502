using System.Reflection;

namespace Unity.Licensing.Platform.Tests;

/// <summary>A test double of interface T: records the names of the members called and answers through a handler.</summary>
public class TestDouble<T> : DispatchProxy where T : class
{
    public List<string> Calls { get; } = new();

    private Func<string, object> m_Handler;

    public static (T Proxy, TestDouble<T> Double) Create(Func<string, object> handler)
    {
        var proxy = DispatchProxy.Create<T, TestDouble<T>>();
        // The proxy is itself a TestDouble<T> implementing T; casting through object reaches the
        // recorder behind it.
        var self = (TestDouble<T>)(object)proxy;
        self.m_Handler = handler;
        return (proxy, self);
    }

    protected override object Invoke(MethodInfo targetMethod, object[] args)
    {
        Calls.Add(targetMethod.Name);
        // The handler sees only the member name, with no arguments, and property getters arrive as
        // "get_Name". Its answer must fit the member's return type.
        return m_Handler(targetMethod.Name);
    }
}
