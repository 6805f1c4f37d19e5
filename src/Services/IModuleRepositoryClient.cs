using SilverSHELL.ModuleRepository.Models;

namespace SilverSHELL.ModuleRepository.Services;

/// <summary>
/// Client for interacting with SilverSHELL module repository
/// </summary>
public interface IModuleRepositoryClient
{
    /// <summary>
    /// Gets all available modules from the repository
    /// </summary>
    Task<IEnumerable<ModulePackage>> GetAllModulesAsync();

    /// <summary>
    /// Searches for modules by name or tags
    /// </summary>
    /// <param name="query">Search query</param>
    Task<IEnumerable<ModulePackage>> SearchModulesAsync(string query);

    /// <summary>
    /// Gets details of a specific module
    /// </summary>
    /// <param name="id">Module ID</param>
    Task<ModulePackage?> GetModuleAsync(string id);

    /// <summary>
    /// Gets all versions of a module
    /// </summary>
    /// <param name="id">Module ID</param>
    Task<IEnumerable<ModulePackage>> GetModuleVersionsAsync(string id);

    /// <summary>
    /// Downloads a module package
    /// </summary>
    /// <param name="id">Module ID</param>
    /// <param name="version">Module version</param>
    /// <param name="destinationPath">Where to save the downloaded package</param>
    /// <returns>Path to the downloaded package</returns>
    Task<string> DownloadModuleAsync(string id, string version, string destinationPath);

    /// <summary>
    /// Checks if the repository is healthy
    /// </summary>
    Task<bool> IsHealthyAsync();
}
