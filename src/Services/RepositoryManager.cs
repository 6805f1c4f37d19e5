/*
 * Keeps an in-memory list of repositories, each paired with its own ModuleRepositoryClient, and
 * fans module queries out across the enabled ones in ascending Priority order. The constructor
 * fills the list from configuration. Afterwards it can be changed by adding, removing or clearing
 * entries, or replaced wholesale from persisted settings. A repository that fails is logged and
 * skipped, so results may come from only some sources. Repositories are matched by Url when adding
 * and removing, and by Name for HTTP client naming and health results.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using SilverSHELL.ModuleRepository.Models;

namespace SilverSHELL.ModuleRepository.Services;

/// <summary>
/// Manages multiple module repositories and aggregates modules from all sources
/// </summary>
public class RepositoryManager
{
    private readonly ILogger<RepositoryManager> _logger;
    private readonly IHttpClientFactory _httpClientFactory;
    /// <summary>
    /// Holds every configured repository, enabled or not; the query methods filter on Enabled each
    /// time they run.
    /// </summary>
    private readonly List<ConfiguredRepository> _repositories = new();

    public RepositoryManager(
        IConfiguration configuration,
        IHttpClientFactory httpClientFactory,
        ILogger<RepositoryManager> logger)
    {
        _httpClientFactory = httpClientFactory;
        _logger = logger;

        // Load repositories from configuration
        LoadRepositoriesFromConfiguration(configuration);
    }

    /// <summary>
    /// Adds a repository at runtime
    /// </summary>
    public void AddRepository(RepositoryConfiguration config)
    {
        if (_repositories.Any(r => r.Configuration.Url == config.Url))
        {
            _logger.LogWarning("Repository {Url} is already configured", config.Url);
            return;
        }

        // The named client is keyed by the repository Name. ModuleRepositoryClient then adds any
        // Authorization header to this client's default headers.
        var httpClient = _httpClientFactory.CreateClient($"ModuleRepository_{config.Name}");
        var client = new ModuleRepositoryClient(httpClient, config);

        _repositories.Add(new ConfiguredRepository
        {
            Configuration = config,
            Client = client
        });

        _logger.LogInformation("Added repository: {Name} ({Url})", config.Name, config.Url);
    }

    /// <summary>
    /// Removes a repository at runtime
    /// </summary>
    public bool RemoveRepository(string url)
    {
        // Only the first entry with a matching Url is removed; the return value tells whether one
        // was found.
        var repo = _repositories.FirstOrDefault(r => r.Configuration.Url == url);
        if (repo != null)
        {
            _repositories.Remove(repo);
            _logger.LogInformation("Removed repository: {Url}", url);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Gets all configured repositories
    /// </summary>
    public IEnumerable<RepositoryConfiguration> GetRepositories()
    {
        // Returns a new list, so callers can enumerate it while repositories change, though the
        // configuration objects themselves are the same instances held here.
        return _repositories.Select(r => r.Configuration).ToList();
    }

    /// <summary>
    /// Clears all repository configurations
    /// </summary>
    public void ClearRepositories()
    {
        _repositories.Clear();
        _logger.LogInformation("Cleared all repositories");
    }

    /// <summary>
    /// Sets repositories from the configuration service (for persistent storage)
    /// </summary>
    public void SetRepositories(IEnumerable<RepositoryConfiguration> configurations)
    {
        // Unlike AddRepository, this path neither validates entries nor skips duplicate Urls. It
        // also discards the repositories that were loaded from configuration.
        _repositories.Clear();

        foreach (var config in configurations)
        {
            var httpClient = _httpClientFactory.CreateClient($"ModuleRepository_{config.Name}");
            var client = new ModuleRepositoryClient(httpClient, config);

            _repositories.Add(new ConfiguredRepository
            {
                Configuration = config,
                Client = client
            });
        }

        _logger.LogInformation("Loaded {Count} repositories", _repositories.Count);
    }

    /// <summary>
    /// Gets the primary ModuleRepositoryClient for checking repository existence
    /// </summary>
    public IModuleRepositoryClient? GetPrimaryClient()
    {
        // Picks the enabled repository with the lowest Priority value. OrderBy is stable, so on a
        // tie the one added earliest wins. Returns null when no repository is enabled.
        var primaryRepo = _repositories
            .Where(r => r.Configuration.Enabled)
            .OrderBy(r => r.Configuration.Priority)
            .FirstOrDefault();
        
        return primaryRepo?.Client;
    }

    /// <summary>
    /// Gets all modules from all repositories (with deduplication)
    /// </summary>
    public async Task<IEnumerable<ModulePackage>> GetAllModulesAsync()
    {
        // Goes through the search path with an empty query rather than each client's
        // GetAllModulesAsync, so it gets the same priority order and deduplication.
        return await SearchAllRepositoriesAsync(string.Empty);
    }

    /// <summary>
    /// Searches for modules across all repositories
    /// </summary>
    public async Task<IEnumerable<ModulePackage>> SearchAllRepositoriesAsync(string query)
    {
        // Modules are appended in priority order, which lets the later GroupBy keep the
        // highest-priority copy. For example, if repositories with Priority 10 and 100 both return
        // id "x", the Priority 10 entry is kept. The result is then sorted newest PublishedDate
        // first.
        var allModules = new List<ModulePackage>();
        var repositories = _repositories
            .Where(r => r.Configuration.Enabled)
            .OrderBy(r => r.Configuration.Priority);

        // Repositories are queried one after another. A failure is logged, and the remaining
        // repositories are still searched.
        foreach (var repo in repositories)
        {
            try
            {
                var modules = await repo.Client.SearchModulesAsync(query);
                allModules.AddRange(modules);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to search repository {Name}", repo.Configuration.Name);
            }
        }

        // Deduplicate by ID, keeping the entry from the highest-priority repository
        return allModules
            .GroupBy(m => m.Id)
            .Select(g => g.First())
            .OrderByDescending(m => m.PublishedDate);
    }

    /// <summary>
    /// Gets a specific module from any repository
    /// </summary>
    public async Task<ModulePackage?> GetModuleAsync(string moduleId)
    {
        var repositories = _repositories
            .Where(r => r.Configuration.Enabled)
            .OrderBy(r => r.Configuration.Priority);

        // Returns the first non-null result in priority order. A repository that throws is logged
        // and skipped, and null means no enabled repository had the module.
        foreach (var repo in repositories)
        {
            try
            {
                var module = await repo.Client.GetModuleAsync(moduleId);
                if (module != null)
                {
                    return module;
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to get module from repository {Name}", repo.Configuration.Name);
            }
        }

        return null;
    }

    /// <summary>
    /// Checks the health of all repositories
    /// </summary>
    public async Task<Dictionary<string, bool>> CheckRepositoryHealthAsync()
    {
        var health = new Dictionary<string, bool>();

        // Checks every repository, including disabled ones. Results are keyed by Name, so two
        // repositories with the same Name leave one entry holding the later result.
        foreach (var repo in _repositories)
        {
            try
            {
                var isHealthy = await repo.Client.IsHealthyAsync();
                health[repo.Configuration.Name] = isHealthy;
            }
            catch
            {
                health[repo.Configuration.Name] = false;
            }
        }

        return health;
    }

    /// <summary>
    /// Reads ModuleRepository:Repositories and then ModuleRepository:CustomRepositories, adding
    /// entries through AddRepository. Entries with a blank Name or Url are skipped, and a custom
    /// entry that reuses an earlier Url is dropped. Properties missing from configuration keep
    /// their defaults, Enabled true and Priority 100.
    /// </summary>
    private void LoadRepositoriesFromConfiguration(IConfiguration configuration)
    {
        _logger.LogInformation("Loading repositories from configuration...");
        
        // Load default repository from configuration
        var repositoriesSection = configuration.GetSection("ModuleRepository:Repositories");
        _logger.LogInformation("Repository configuration section exists: {Exists}", repositoriesSection.Exists());
        
        var defaultRepos = repositoriesSection.Get<RepositoryConfiguration[]>();
        if (defaultRepos != null && defaultRepos.Length > 0)
        {
            _logger.LogInformation("Found {Count} repository configurations", defaultRepos.Length);
            foreach (var repoConfig in defaultRepos)
            {
                if (repoConfig.IsValid())
                {
                    AddRepository(repoConfig);
                }
                else
                {
                    _logger.LogWarning("Skipping invalid repository configuration: Name='{Name}', Url='{Url}'", 
                        repoConfig.Name, repoConfig.Url);
                }
            }
        }
        else
        {
            _logger.LogWarning("No repositories found in configuration section 'ModuleRepository:Repositories'");
        }

        // Load additional repositories from additional configuration
        var additionalRepos = configuration.GetSection("ModuleRepository:CustomRepositories")
            .Get<RepositoryConfiguration[]>();
        
        // Unlike the first section, an absent or empty custom section logs no warning.
        if (additionalRepos != null)
        {
            foreach (var repoConfig in additionalRepos)
            {
                if (repoConfig.IsValid())
                {
                    AddRepository(repoConfig);
                }
                else
                {
                    _logger.LogWarning("Skipping invalid custom repository configuration: Name='{Name}', Url='{Url}'", 
                        repoConfig.Name, repoConfig.Url);
                }
            }
        }
        
        // The count covers both sections after validation and Url deduplication.
        _logger.LogInformation("Loaded {Count} repositories from configuration", _repositories.Count);
        
        // Log each repository for debugging
        if (_repositories.Count == 0)
        {
            _logger.LogWarning("No repositories configured! Module installation will not be available.");
        }
        else
        {
            foreach (var repo in _repositories)
            {
                _logger.LogInformation("  → Repository: {Name} ({Url}) - Enabled: {Enabled}, Priority: {Priority}",
                    repo.Configuration.Name,
                    repo.Configuration.Url,
                    repo.Configuration.Enabled,
                    repo.Configuration.Priority);
            }
        }
    }
}

/// <summary>
/// Internal class to track repository configuration and client
/// </summary>
internal class ConfiguredRepository
{
    /// <summary>
    /// Both properties are set whenever RepositoryManager creates an entry, and being init-only,
    /// they cannot be changed afterwards.
    /// </summary>
    public RepositoryConfiguration Configuration { get; init; }
    public IModuleRepositoryClient Client { get; init; }
}
