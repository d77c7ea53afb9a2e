/*
 * Describes a product as displayed and installed, combining catalog data with its detected version
 * and state. Seven strings must be set, and the other members fall back to defaults.
 */
namespace IxvaRa.Core.Models;

public sealed class SoftwareProduct
{
    public required string Id { get; init; }
    public required string Name { get; init; }
    public required string PackageId { get; init; }
    public required string Provider { get; init; }
    public required string Publisher { get; init; }
    public required string Description { get; init; }
    public required string IconKey { get; init; }
    public string? Version { get; init; }
    public string? Locale { get; init; }
    public InstallationState State { get; init; }
    /// <summary>
    /// Unless set, a product targets x64 in machine scope, is enabled and is detected through
    /// winget.
    /// </summary>
    public string Architecture { get; init; } = "x64";
    public string PreferredScope { get; init; } = "machine";
    public bool Enabled { get; init; } = true;
    public string DetectionType { get; init; } = "winget";
    public IReadOnlyList<string> RegistryDisplayNames { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> ExecutablePaths { get; init; } = Array.Empty<string>();
    /// <summary>
    /// If not set, the minimum Windows version is 10.0 and the timeout is 20 minutes.
    /// </summary>
    public string MinimumWindowsVersion { get; init; } = "10.0";
    public int TimeoutMinutes { get; init; } = 20;
}
