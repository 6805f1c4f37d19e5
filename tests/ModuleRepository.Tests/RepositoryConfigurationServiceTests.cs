using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using ModuleRepository.Stubs;
using SilverSHELL.ModuleRepository.Models;
using SilverSHELL.ModuleRepository.Services;
using static ModuleRepository.Tests.Library;

namespace ModuleRepository.Tests;

public class RepositoryConfigurationServiceTests
{
    [Fact]
    public async Task SettingsAreSavedLoadedAndClearedInLocalStorage()
    {
        var localStorage = new LocalStorageJSRuntime();
        using var scope = Services([], jsRuntime: localStorage).CreateScope();
        var settings = scope.ServiceProvider.GetRequiredService<RepositoryConfigurationService>();
        RepositoryConfiguration[] saved =
        [
            Repo("private", "http://repo.test/private", apiKey: "key"),
            Repo("off", "http://repo.test/off", priority: 7, enabled: false),
        ];

        await settings.SaveRepositoriesAsync(saved);
        Assert.Equal(saved.Select(Fields), (await settings.LoadRepositoriesAsync()).Select(Fields));

        await settings.ClearRepositoriesAsync();
        Assert.Empty(await settings.LoadRepositoriesAsync());

        await localStorage.InvokeVoidAsync("localStorage.setItem", "silvershell.repositories", "not json");
        Assert.Empty(await settings.LoadRepositoriesAsync());
    }

    private static (string, string, string?, bool, int) Fields(RepositoryConfiguration repository) =>
        (repository.Name, repository.Url, repository.ApiKey, repository.Enabled, repository.Priority);
}
