using IxvaRa.Core.Interfaces;
using IxvaRa.Core.Models;

namespace IxvaRa.Infrastructure.Detection;

/// <summary>
/// Routes each product by DetectionType; a .NET runtime also gets winget's available version.
/// </summary>
public sealed class ProductionDetectionService(RegistryDetectionService registryDetection, DotnetRuntimeDetectionService dotnetRuntimeDetection) : IDetectionService
{
    /// <summary>
    /// The type is matched case-insensitively. For "dotnet" the runtime listing replaces the
    /// registry and executable lookup. An unknown type throws, which DetectAllAsync records as
    /// Error.
    /// </summary>
    public async Task<DetectionResult> DetectAsync(SoftwareProduct product, CancellationToken cancellationToken = default)
        => product.DetectionType.ToLowerInvariant() switch
        {
            "winget" or "registry" => await registryDetection.DetectAsync(product, cancellationToken),
            "dotnet" => await registryDetection.DetectAsync(product, (await dotnetRuntimeDetection.DetectAsync(product, cancellationToken)).InstalledVersion, cancellationToken),
            _ => throw new NotSupportedException($"Tipo de detecção desconhecido: {product.DetectionType}.")
        };
}
