using System.ComponentModel;
using IxvaRa.Core.Interfaces;
using IxvaRa.Core.Models;
using IxvaRa.Infrastructure.Process;

namespace IxvaRa.Infrastructure.Detection;

/// <summary>
/// A runtime product names the runtime and major version in RegistryDisplayNames, as the line of
/// dotnet --list-runtimes begins: "Microsoft.WindowsDesktop.App 8.".
/// </summary>
public sealed class DotnetRuntimeDetectionService(ProcessRunner processRunner) : IDetectionService
{
    public async Task<DetectionResult> DetectAsync(SoftwareProduct product, CancellationToken cancellationToken = default)
    {
        string output;
        try
        {
            output = (await processRunner.RunAsync("dotnet", ["--list-runtimes"], TimeSpan.FromSeconds(30), cancellationToken)).StandardOutput;
        }
        catch (Win32Exception)
        {
            // No dotnet host on PATH means no runtime is installed.
            output = string.Empty;
        }

        var installedVersion = output.Split('\n')
            .Where(line => product.RegistryDisplayNames.Any(prefix => line.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
            .Select(line => line.Split(' ')[1])
            .OrderByDescending(version => version, Comparer<string>.Create(VersionComparer.Compare))
            .FirstOrDefault();
        return RegistryDetectionService.ToResult(installedVersion, null);
    }
}
