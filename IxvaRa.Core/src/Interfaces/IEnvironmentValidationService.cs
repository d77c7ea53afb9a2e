/*
 * Contract that checks the environment asynchronously and returns an EnvironmentStatus.
 */
using IxvaRa.Core.Models;

namespace IxvaRa.Core.Interfaces;

public interface IEnvironmentValidationService
{
    Task<EnvironmentStatus> ValidateAsync(CancellationToken cancellationToken = default);
}
