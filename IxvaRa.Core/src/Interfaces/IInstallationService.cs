/*
 * Contract that installs a SoftwareProduct, optionally given an earlier DetectionResult, and
 * returns an InstallationResult.
 */
using IxvaRa.Core.Models;

namespace IxvaRa.Core.Interfaces;

public interface IInstallationService
{
    Task<InstallationResult> InstallAsync(SoftwareProduct product, DetectionResult? currentDetection = null, CancellationToken cancellationToken = default);
}
