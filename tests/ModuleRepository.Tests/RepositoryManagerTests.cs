using Microsoft.Extensions.DependencyInjection;
using SilverSHELL.ModuleRepository.Services;
using static ModuleRepository.Tests.Library;

namespace ModuleRepository.Tests;

public class RepositoryManagerTests
{
    [Fact]
    public void RegistrationLoadsEachValidConfiguredRepositoryOnce()
    {
        var manager = Services(
            [Repo("official", "http://repo.test/official"), Repo("no url", ""), Repo("community", "http://repo.test/community")],
            [Repo("official again", "http://repo.test/official")]).GetRequiredService<RepositoryManager>();

        Assert.Equal(["official", "community"], Names(manager));
    }

    [Fact]
    public void RepositoryListChangesAtRuntime()
    {
        var manager = Manager(Repo("official", "http://repo.test/official"));

        manager.AddRepository(Repo("same url", "http://repo.test/official"));
        manager.AddRepository(Repo("community", "http://repo.test/community"));
        Assert.Equal(["official", "community"], Names(manager));

        Assert.True(manager.RemoveRepository("http://repo.test/official"));
        Assert.False(manager.RemoveRepository("http://repo.test/official"));
        Assert.Equal(["community"], Names(manager));

        manager.SetRepositories([Repo("disabled", "http://repo.test/disabled", enabled: false)]);
        Assert.Equal(["disabled"], Names(manager));
        Assert.Null(manager.GetPrimaryClient());

        manager.ClearRepositories();
        Assert.Empty(manager.GetRepositories());
    }

    private static string[] Names(RepositoryManager manager) =>
        manager.GetRepositories().Select(r => r.Name).ToArray();
}
