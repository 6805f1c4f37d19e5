using Microsoft.AspNetCore.Builder;

namespace ModuleRepository.Tests;

/// <summary>
/// The stub module repository server with its shipped data, started in-process on a free
/// loopback port.
/// </summary>
public sealed class StubServerFixture : IAsyncLifetime
{
    private readonly WebApplication _server = StubServer.Build(["--urls", "http://127.0.0.1:0"]);

    public string Url => _server.Urls.First();

    public Task InitializeAsync() => _server.StartAsync();

    public Task DisposeAsync() => _server.DisposeAsync().AsTask();
}
