/*
 * Holds the full list of products that make up one catalog.
 */
namespace IxvaRa.Core.Models;

public sealed class Catalog
{
    public required IReadOnlyList<SoftwareProduct> Products { get; init; }
}
