using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using SilverSHELL.ModuleRepository.Extensions;
using SilverSHELL.ModuleRepository.Models;
using SilverSHELL.ModuleRepository.Services;

namespace ModuleRepository.Tests;

/// <summary>
/// Joins the library as a web app does: an in-memory configuration handed to the registration
/// extension, and IJSRuntime registered by the caller when it is given.
/// </summary>
internal static class Library
{
    public static ServiceProvider Services(
        RepositoryConfiguration[] repositories,
        RepositoryConfiguration[]? customRepositories = null,
        IJSRuntime? jsRuntime = null)
    {
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(Settings("Repositories", repositories)
                .Concat(Settings("CustomRepositories", customRepositories ?? [])))
            .Build();
        var services = new ServiceCollection();
        if (jsRuntime != null)
        {
            services.AddSingleton(jsRuntime);
        }

        return services.AddSilverShellModuleRepository(configuration).BuildServiceProvider();
    }

    public static RepositoryManager Manager(params RepositoryConfiguration[] repositories) =>
        Services(repositories).GetRequiredService<RepositoryManager>();

    public static RepositoryConfiguration Repo(
        string name, string url, int priority = 100, bool enabled = true, string? apiKey = null) =>
        new() { Name = name, Url = url, Priority = priority, Enabled = enabled, ApiKey = apiKey };

    private static IEnumerable<KeyValuePair<string, string?>> Settings(
        string section, RepositoryConfiguration[] repositories) =>
        repositories.SelectMany((repository, index) => new Dictionary<string, string?>
        {
            [$"ModuleRepository:{section}:{index}:Name"] = repository.Name,
            [$"ModuleRepository:{section}:{index}:Url"] = repository.Url,
            [$"ModuleRepository:{section}:{index}:ApiKey"] = repository.ApiKey,
            [$"ModuleRepository:{section}:{index}:Enabled"] = repository.Enabled.ToString(),
            [$"ModuleRepository:{section}:{index}:Priority"] = repository.Priority.ToString(),
        });
}
