/*
 * Contract for loading a Catalog asynchronously, with optional cancellation.
 */
using IxvaRa.Core.Models;

namespace IxvaRa.Core.Interfaces;

public interface ICatalogProvider
{
    Task<Catalog> LoadAsync(CancellationToken cancellationToken = default);
}
