using System.Text.Json;
using Microsoft.JSInterop;
using SilverSHELL.ModuleRepository.Models;

namespace SilverSHELL.ModuleRepository.Services;

/// <summary>
/// Service for persisting and loading repository configurations from browser local storage
/// </summary>
public class RepositoryConfigurationService
{
    private readonly IJSRuntime _jsRuntime;
    /// <summary>
    /// All repository settings share this single local storage entry, overwritten as a whole on
    /// each save.
    /// </summary>
    private const string StorageKey = "silvershell.repositories";

    public RepositoryConfigurationService(IJSRuntime jsRuntime)
    {
        _jsRuntime = jsRuntime;
    }

    /// <summary>
    /// Saves the repository configurations to browser local storage
    /// </summary>
    public async Task SaveRepositoriesAsync(IEnumerable<RepositoryConfiguration> repositories)
    {
        // The serialized list includes ApiKey values, so they are kept in local storage alongside
        // the other settings.
        var json = JsonSerializer.Serialize(repositories);
        await _jsRuntime.InvokeVoidAsync("localStorage.setItem", StorageKey, json);
    }

    /// <summary>
    /// Loads the repository configurations from browser local storage
    /// </summary>
    public async Task<List<RepositoryConfiguration>> LoadRepositoriesAsync()
    {
        // Missing, empty or unreadable stored data, or a failing JS call, all produce an empty
        // list so startup can continue.
        try
        {
            var json = await _jsRuntime.InvokeAsync<string?>("localStorage.getItem", StorageKey);
            if (string.IsNullOrEmpty(json))
            {
                return new List<RepositoryConfiguration>();
            }

            return JsonSerializer.Deserialize<List<RepositoryConfiguration>>(json) ?? new List<RepositoryConfiguration>();
        }
        catch
        {
            return new List<RepositoryConfiguration>();
        }
    }

    /// <summary>
    /// Clears all repository configurations from browser local storage
    /// </summary>
    public async Task ClearRepositoriesAsync()
    {
        await _jsRuntime.InvokeVoidAsync("localStorage.removeItem", StorageKey);
    }
}
