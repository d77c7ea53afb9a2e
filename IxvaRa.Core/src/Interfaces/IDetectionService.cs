/*
 * Contract that inspects one SoftwareProduct asynchronously and returns its DetectionResult.
 */
using IxvaRa.Core.Models;

namespace IxvaRa.Core.Interfaces;

public interface IDetectionService
{
    Task<DetectionResult> DetectAsync(SoftwareProduct product, CancellationToken cancellationToken = default);
}
