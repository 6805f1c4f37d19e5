namespace SilverSHELL.ModuleRepository.Models;

/// <summary>
/// Configuration for a module repository
/// </summary>
public class RepositoryConfiguration
{
    /// <summary>
    /// Gets or sets the repository name (user-friendly name)
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the repository URL
    /// </summary>
    public string Url { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets API key for authenticated access (optional)
    /// </summary>
    public string? ApiKey { get; set; }

    /// <summary>
    /// Gets or sets whether this repository is enabled
    /// </summary>
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// Gets or sets the repository priority for conflict resolution (lower value = higher priority)
    /// </summary>
    public int Priority { get; set; } = 100;

    /// <summary>
    /// Validates the repository configuration
    /// </summary>
    public bool IsValid()
    {
        // Only presence is checked; Url is not parsed, so a malformed URL passes and fails later
        // at request time.
        return !string.IsNullOrWhiteSpace(Name)
            && !string.IsNullOrWhiteSpace(Url);
    }
}
