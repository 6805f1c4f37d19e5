using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using static ModuleRepository.Tests.Library;

namespace ModuleRepository.Tests;

public class RepositoryServerTests(StubServerFixture server) : IClassFixture<StubServerFixture>
{
    private const string PrivateKey = "private-demo-key";

    private string Url => server.Url;

    [Fact]
    public async Task SearchAcrossRepositoriesSkipsFailuresAndKeepsTheHigherPriorityEntry()
    {
        var manager = Manager(
            Repo("community", $"{Url}/community", priority: 2),
            Repo("unreachable", ClosedPortUrl(), priority: 0),
            Repo("private", $"{Url}/private", priority: 1, enabled: false, apiKey: PrivateKey),
            Repo("official", $"{Url}/official", priority: 1));

        var weather = (await manager.SearchAllRepositoriesAsync("weather")).ToList();
        Assert.Equal(["Weather Widget"], weather.Select(m => m.Name));

        var all = (await manager.GetAllModulesAsync()).ToList();
        Assert.Equal(["Weather.Widget", "Theme.Dark", "Backup.Restore"], all.Select(m => m.Id));
        Assert.Equal("1.1.0", all[0].Version);

        Assert.Equal(["Backup.Restore"], (await manager.SearchAllRepositoriesAsync("& Restore")).Select(m => m.Id));
    }

    [Fact]
    public async Task GetModuleTakesTheFirstRepositoryByPriorityThatHasIt()
    {
        var manager = Manager(
            Repo("community", $"{Url}/community", priority: 2),
            Repo("official", $"{Url}/official", priority: 1));

        Assert.Equal("Dark Theme", (await manager.GetModuleAsync("Theme.Dark"))?.Name);
        Assert.Equal("Weather Widget", (await manager.GetModuleAsync("Weather.Widget"))?.Name);
        Assert.Null(await manager.GetModuleAsync("Unknown.Module"));
    }

    [Fact]
    public async Task HealthCoversEveryRepository()
    {
        var manager = Manager(
            Repo("official", $"{Url}/official"),
            Repo("missing", $"{Url}/missing"),
            Repo("unreachable", ClosedPortUrl()),
            Repo("disabled", $"{Url}/community", enabled: false));

        var health = await manager.CheckRepositoryHealthAsync();

        Assert.Equal(
            new Dictionary<string, bool> { ["official"] = true, ["missing"] = false, ["unreachable"] = false, ["disabled"] = true },
            health);
    }

    [Fact]
    public async Task PrimaryClientBrowsesTheEnabledRepositoryWithTheLowestPriority()
    {
        var client = Manager(
            Repo("community", $"{Url}/community", priority: 5),
            Repo("private", $"{Url}/private", priority: 0, enabled: false, apiKey: PrivateKey),
            Repo("official", $"{Url}/official", priority: 1)).GetPrimaryClient()!;

        Assert.True(await client.IsHealthyAsync());
        Assert.Equal(["Weather.Widget", "Backup.Restore"], (await client.GetAllModulesAsync()).Select(m => m.Id));
        Assert.Equal(["Weather.Widget"], (await client.SearchModulesAsync("DESKTOP")).Select(m => m.Id));
        Assert.Equal(">=1.2.0", (await client.GetModuleAsync("Backup.Restore"))?.RequiredSilverSHELLVersion);
        Assert.Equal(["1.0.0", "1.1.0"], (await client.GetModuleVersionsAsync("Weather.Widget")).Select(m => m.Version));
        Assert.Null(await client.GetModuleAsync("Unknown.Module"));
        Assert.Empty(await client.GetModuleVersionsAsync("Unknown.Module"));
    }

    [Fact]
    public async Task DownloadWritesThePackageInsideTheFolder()
    {
        var client = Manager(Repo("official", $"{Url}/official")).GetPrimaryClient()!;
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        var path = await client.DownloadModuleAsync("Weather.Widget", "1.0.0", folder);

        Assert.Equal(Path.Combine(folder, "Weather.Widget.1.0.0.nupkg"), path);
        Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "data/official/packages/Weather.Widget.1.0.0.nupkg")), File.ReadAllBytes(path));
        Directory.Delete(folder, true);

        await Assert.ThrowsAsync<HttpRequestException>(() => client.DownloadModuleAsync("Weather.Widget", "9.9.9", folder));
        Assert.False(Directory.Exists(folder));

        // A sane server never answers such a path, so this one answers 200 to any path.
        await using var anyPath = WebApplication.Create(["--urls", "http://127.0.0.1:0"]);
        anyPath.Run(context => context.Response.WriteAsync("package"));
        await anyPath.StartAsync();
        var anyPathClient = Manager(Repo("any path", anyPath.Urls.First())).GetPrimaryClient()!;
        await Assert.ThrowsAsync<ArgumentException>(() => anyPathClient.DownloadModuleAsync("../x", "1.0.0", folder));
        Assert.False(Directory.Exists(folder));
    }

    [Fact]
    public async Task PrivateRepositoryAnswersOnlyWithItsApiKey()
    {
        var manager = Manager(Repo("private", $"{Url}/private", apiKey: PrivateKey));
        Assert.Equal("Audit Log", (await manager.GetModuleAsync("Audit.Log"))?.Name);

        manager.SetRepositories([Repo("anonymous", $"{Url}/private")]);
        Assert.Null(await manager.GetModuleAsync("Audit.Log"));
        Assert.False((await manager.CheckRepositoryHealthAsync())["anonymous"]);
    }

    private static string ClosedPortUrl()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return $"http://127.0.0.1:{port}/unreachable";
    }
}
