/*
 * Contract that asynchronously writes a report from a product collection and an EnvironmentStatus.
 */
using IxvaRa.Core.Models;

namespace IxvaRa.Core.Interfaces;

public interface ISessionReportService
{
    Task WriteAsync(IReadOnlyCollection<SoftwareProduct> products, EnvironmentStatus environment, CancellationToken cancellationToken = default);
}
