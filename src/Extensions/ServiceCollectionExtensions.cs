using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SilverSHELL.ModuleRepository.Services;

namespace SilverSHELL.ModuleRepository.Extensions;

/// <summary>
/// Extension methods for registering SilverSHELL module repository services
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Adds module repository services to the service collection
    /// </summary>
    public static IServiceCollection AddSilverShellModuleRepository(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        // Register HttpClient factory
        services.AddHttpClient();

        // Register repository configuration persistence service (scoped)
        services.AddScoped<RepositoryConfigurationService>();

        // Register RepositoryManager as a singleton
        services.AddSingleton<RepositoryManager>(sp =>
        {
            // RepositoryManager is built by hand so the configuration passed to this method is
            // used instead of one resolved from the container.
            var httpClientFactory = sp.GetRequiredService<IHttpClientFactory>();
            var logger = sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<RepositoryManager>>();
            
            // As a singleton, the manager loads configuration once and keeps its repository list
            // for the application's lifetime, while RepositoryConfigurationService is scoped.
            return new RepositoryManager(
                configuration,
                httpClientFactory,
                logger);
        });

        return services;
    }
}
