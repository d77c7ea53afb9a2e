using System.Text.Json;
using IxvaRa.Core.Interfaces;
using IxvaRa.Core.Models;

namespace IxvaRa.Infrastructure.Catalog;

/// <summary>
/// Reads a JSON array of catalog entries; bad JSON or a missing required field throws JsonException.
/// </summary>
public sealed class SoftwareCatalogProvider(string path) : ICatalogProvider
{
    /// <summary>
    /// Web defaults match property names case-insensitively, expect camelCase and accept numbers
    /// written as strings.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web);

    public async Task<Core.Models.Catalog> LoadAsync(CancellationToken cancellationToken = default)
    {
        await using var stream = File.OpenRead(path);
        // A file holding just null gives an empty catalog instead of an error.
        var entries = await JsonSerializer.DeserializeAsync<List<CatalogEntry>>(stream, Options, cancellationToken) ?? [];
        // Disabled entries are dropped here, so no later code sees one.
        return new Core.Models.Catalog { Products = entries.Where(entry => entry.Enabled).Select(ToProduct).ToArray() };
    }

    /// <summary>
    /// A negative timeout also falls back to 20 minutes.
    /// </summary>
    private static SoftwareProduct ToProduct(CatalogEntry entry) => new()
    {
        Id = entry.Id,
        Name = entry.DisplayName,
        PackageId = entry.PackageId,
        Provider = entry.Provider,
        Publisher = entry.Publisher,
        Description = entry.Description,
        IconKey = entry.IconKey,
        Locale = entry.Locale,
        Architecture = entry.Architecture,
        PreferredScope = entry.PreferredScope,
        Enabled = entry.Enabled,
        DetectionType = entry.DetectionType,
        RegistryDisplayNames = entry.RegistryDisplayNames,
        ExecutablePaths = entry.ExecutablePaths,
        MinimumWindowsVersion = entry.MinimumWindowsVersion,
        // An omitted timeout (0) keeps SoftwareProduct's default of 20 minutes.
        TimeoutMinutes = entry.TimeoutMinutes > 0 ? entry.TimeoutMinutes : 20
    };
}
