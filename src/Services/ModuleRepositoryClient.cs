/*
 * Wraps one repository's HTTP API. Every call builds an absolute URL from the configured base
 * address plus an /api/... route, and the JSON endpoints are deserialized into ModulePackage.
 * Lookups of a single module or its versions turn HTTP errors into null or an empty list, while
 * listing and searching let those errors reach the caller. Downloads stream a .nupkg file to disk
 * under a name built from the id and version.
 */
using System.Net.Http.Json;
using SilverSHELL.ModuleRepository.Models;

namespace SilverSHELL.ModuleRepository.Services;

/// <summary>
/// Client for interacting with SilverSHELL module repositories
/// </summary>
public class ModuleRepositoryClient : IModuleRepositoryClient
{
    private readonly HttpClient _httpClient;
    private readonly string _repositoryUrl;

    public ModuleRepositoryClient(HttpClient httpClient, RepositoryConfiguration configuration)
    {
        _httpClient = httpClient;
        _repositoryUrl = configuration.Url.TrimEnd('/');
        
        // Set authorization header if API key is provided
        if (!string.IsNullOrWhiteSpace(configuration.ApiKey))
        {
            // The header goes onto the HttpClient's default headers, so it is sent with every
            // request made through this HttpClient.
            _httpClient.DefaultRequestHeaders.Add("Authorization", $"Bearer {configuration.ApiKey}");
        }
    }

    public async Task<IEnumerable<ModulePackage>> GetAllModulesAsync()
    {
        var response = await _httpClient.GetFromJsonAsync<ModulePackage[]>($"{_repositoryUrl}/api/modules");
        // A JSON null body yields an empty sequence rather than null; a non-success status code
        // throws from GetFromJsonAsync.
        return response ?? Array.Empty<ModulePackage>();
    }

    public async Task<IEnumerable<ModulePackage>> SearchModulesAsync(string query)
    {
        // The query is percent-encoded, so "a b" is sent as q=a%20b.
        var encodedQuery = Uri.EscapeDataString(query);
        var response = await _httpClient.GetFromJsonAsync<ModulePackage[]>(
            $"{_repositoryUrl}/api/modules/search?q={encodedQuery}");
        return response ?? Array.Empty<ModulePackage>();
    }

    public async Task<ModulePackage?> GetModuleAsync(string id)
    {
        try
        {
            return await _httpClient.GetFromJsonAsync<ModulePackage>(
                $"{_repositoryUrl}/api/modules/{id}");
        }
        catch (HttpRequestException)
        {
            // GetFromJsonAsync throws HttpRequestException on a non-success status such as 404,
            // which is reported here as no module found.
            return null;
        }
    }

    public async Task<IEnumerable<ModulePackage>> GetModuleVersionsAsync(string id)
    {
        try
        {
            var response = await _httpClient.GetFromJsonAsync<ModulePackage[]>(
                $"{_repositoryUrl}/api/modules/{id}/versions");
            return response ?? Array.Empty<ModulePackage>();
        }
        catch (HttpRequestException)
        {
            return Array.Empty<ModulePackage>();
        }
    }

    public async Task<string> DownloadModuleAsync(string id, string version, string destinationPath)
    {
        var downloadUrl = $"{_repositoryUrl}/api/modules/{id}/{version}/download";
        
        var response = await _httpClient.GetAsync(downloadUrl);
        response.EnsureSuccessStatusCode();

        // Create filename based on module ID and version
        var filename = $"{id}.{version}.nupkg";
        var filePath = Path.Combine(destinationPath, filename);

        // The package file must land inside the destination directory
        var fullDestinationPath = Path.GetFullPath(destinationPath);
        // The combined path is resolved and expressed relative to the destination, and any result
        // of ".", "..", a leading ".." segment or a rooted path is rejected. For example, id
        // "core" with version "1.2.0" gives "core.1.2.0.nupkg", whose relative path is just that
        // name, so it is accepted.
        var relativeFilePath = Path.GetRelativePath(fullDestinationPath, Path.GetFullPath(filePath));
        if (relativeFilePath == "."
            || relativeFilePath == ".."
            || relativeFilePath.StartsWith(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal)
            || relativeFilePath.StartsWith(".." + Path.AltDirectorySeparatorChar, StringComparison.Ordinal)
            || Path.IsPathRooted(relativeFilePath))
        {
            throw new ArgumentException($"Module id '{id}' and version '{version}' do not form a valid package file name.");
        }

        // Ensure directory exists
        Directory.CreateDirectory(destinationPath);

        // Download file
        using var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
        // The response body is copied into the file, and FileMode.Create truncates any existing
        // file of that name; the stream is closed when the method completes.
        await response.Content.CopyToAsync(fileStream);

        return filePath;
    }

    public async Task<bool> IsHealthyAsync()
    {
        try
        {
            var response = await _httpClient.GetAsync($"{_repositoryUrl}/api/health");
            // Any non-success status, or any exception, counts as unhealthy.
            return response.IsSuccessStatusCode;
        }
        catch
        {
            return false;
        }
    }
}
