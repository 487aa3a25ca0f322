using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using StubBackend;
using StubBackend.State;

namespace SellaTra.Tests;

/// <summary>
/// The backend stand-in (stubs/Backend) running in-process on a free loopback port, with an "ApiClient" pointed at it.
/// </summary>
public sealed class BackendFixture : IAsyncLifetime
{
    public WebApplication App { get; private set; } = null!;

    public Uri BaseAddress { get; private set; } = null!;

    /// <summary>The stand-in's state (seed and simulation), for expectations.</summary>
    public BackendState State => App.Services.GetRequiredService<BackendState>();

    public async Task InitializeAsync()
    {
        App = await BackendHost.StartAsync();
        BaseAddress = App.BaseAddress();
    }

    public async Task DisposeAsync() => await App.DisposeAsync();

    /// <summary>Logging and the "ApiClient" HttpClient with the stand-in's address; add the services under test.</summary>
    public ServiceCollection Services()
    {
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddHttpClient("ApiClient", c => c.BaseAddress = BaseAddress);
        return services;
    }

    public IHttpClientFactory HttpClientFactory => Services().BuildServiceProvider().GetRequiredService<IHttpClientFactory>();
}

/// <summary>
/// An implementation of interface <typeparamref name="T"/> that answers members named in the given table
/// (methods by name, properties as "get_Name") and default values otherwise (a completed task for Task).
/// </summary>
public class Fake<T> : DispatchProxy where T : class
{
    private Dictionary<string, object?> _answers = new();

    public static T With(Dictionary<string, object?> answers)
    {
        var proxy = Create<T, Fake<T>>();
        ((Fake<T>)(object)proxy)._answers = answers;
        return proxy;
    }

    protected override object? Invoke(MethodInfo? method, object?[]? args)
    {
        if (_answers.TryGetValue(method!.Name, out var answer)) return answer;
        var type = method.ReturnType;
        if (type == typeof(Task)) return Task.CompletedTask;
        return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
    }
}
