/*
 * Describes one catalog item as init-only data: its identity, package source, install preferences,
 * detection settings and display text. Every string except Locale must be set when the object is
 * created.
 */
namespace IxvaRa.Core.Models;

public sealed class CatalogEntry
{
    public required string Id { get; init; }
    public required string DisplayName { get; init; }
    public required string PackageId { get; init; }
    public required string Provider { get; init; }
    public required string Architecture { get; init; }
    public required string PreferredScope { get; init; }
    public string? Locale { get; init; }
    /// <summary>
    /// There is no initializer, so Enabled is false unless it is set explicitly.
    /// </summary>
    public bool Enabled { get; init; }
    public required string DetectionType { get; init; }
    /// <summary>
    /// Both lists start empty, so they are not null when omitted.
    /// </summary>
    public IReadOnlyList<string> RegistryDisplayNames { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> ExecutablePaths { get; init; } = Array.Empty<string>();
    public required string MinimumWindowsVersion { get; init; }
    public int TimeoutMinutes { get; init; }
    public required string Publisher { get; init; }
    public required string Description { get; init; }
    public required string IconKey { get; init; }
}
