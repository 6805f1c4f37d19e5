namespace SilverSHELL.ModuleRepository.Models;

/// <summary>
/// Represents a module package available from a repository
/// </summary>
public class ModulePackage
{
    /// <summary>
    /// Gets or sets the module's unique identifier
    /// </summary>
    public required string Id { get; set; }

    /// <summary>
    /// Gets or sets the module's display name
    /// </summary>
    public required string Name { get; set; }

    /// <summary>
    /// Gets or sets the module's version (semantic versioning)
    /// </summary>
    public required string Version { get; set; }

    /// <summary>
    /// Gets or sets the module's description
    /// </summary>
    public required string Description { get; set; }

    /// <summary>
    /// Gets or sets the module's author name
    /// </summary>
    public required string Author { get; set; }

    /// <summary>
    /// Gets or sets the URL to download the module package (.nupkg file)
    /// </summary>
    public required string DownloadUrl { get; set; }

    /// <summary>
    /// Gets or sets the package file size in bytes
    /// </summary>
    public long PackageSize { get; set; }

    /// <summary>
    /// Gets or sets the publish date
    /// </summary>
    public DateTime PublishedDate { get; set; }

    /// <summary>
    /// Gets or sets the number of downloads
    /// </summary>
    public int Downloads { get; set; }

    /// <summary>
    /// Gets or sets the module icon URL
    /// </summary>
    public string? Icon { get; set; }

    /// <summary>
    /// Gets or sets screenshot URLs for the module
    /// </summary>
    public string[]? Screenshots { get; set; }

    /// <summary>
    /// Gets or sets the required SilverSHELL version range
    /// </summary>
    public required string RequiredSilverSHELLVersion { get; set; }

    /// <summary>
    /// Gets or sets the license information
    /// </summary>
    public string? License { get; set; }

    /// <summary>
    /// Gets or sets the project website or repository URL
    /// </summary>
    public string? ProjectUrl { get; set; }

    /// <summary>
    /// Gets or sets tags for categorization and search
    /// </summary>
    public string[] Tags { get; set; } = Array.Empty<string>();

    /// <summary>
    /// Gets or sets module dependencies
    /// </summary>
    public ModuleDependency[] Dependencies { get; set; } = Array.Empty<ModuleDependency>();

    /// <summary>
    /// Gets or sets the repository this package comes from
    /// </summary>
    public string? RepositoryUrl { get; set; }
}
