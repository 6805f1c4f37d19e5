namespace SilverSHELL.ModuleRepository.Models;

/// <summary>
/// Represents a dependency required for a module
/// </summary>
public class ModuleDependency
{
    /// <summary>
    /// Gets or sets the dependent module's unique identifier
    /// </summary>
    public required string ModuleId { get; set; }

    /// <summary>
    /// Gets or sets the required version constraint (e.g., "1.0.0", ">=1.0.0", "^1.0.0")
    /// </summary>
    public required string VersionConstraint { get; set; }
}
