using System.Diagnostics;
using IxvaRa.Core.Interfaces;
using IxvaRa.Core.Models;
using Microsoft.Win32;

namespace IxvaRa.Infrastructure.Detection;

/// <summary>
/// Finds the installed version in the Windows uninstall keys, else in the product's executables,
/// and the available version through winget.
/// </summary>
public sealed class RegistryDetectionService(IWingetService wingetService) : IDetectionService
{
    private const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

    /// <summary>
    /// The registry is searched first; executables are checked only when no uninstall entry
    /// matches.
    /// </summary>
    public Task<DetectionResult> DetectAsync(SoftwareProduct product, CancellationToken cancellationToken = default)
        => DetectAsync(product, FindRegistryVersion(product.RegistryDisplayNames) ?? FindExecutableVersion(product.ExecutablePaths), cancellationToken);

    /// <summary>
    /// Joins an installed version found elsewhere (null when not installed, empty when the
    /// version is unknown) with the version winget offers.
    /// </summary>
    public async Task<DetectionResult> DetectAsync(SoftwareProduct product, string? installedVersion, CancellationToken cancellationToken = default)
        => ToResult(installedVersion, await wingetService.GetAvailableVersionAsync(product.PackageId, cancellationToken));

    /// <summary>
    /// Examples: "1.2" against "1.3" is UpdateAvailable. "1.3" against "1.3", or any version
    /// against a null available version, is UpToDate. An empty installed version is UpToDate with
    /// no installed version, since it cannot be compared.
    /// </summary>
    internal static DetectionResult ToResult(string? installedVersion, string? availableVersion)
    {
        if (installedVersion is null)
        {
            return new DetectionResult(InstallationState.NotInstalled, null, availableVersion, "Produto não instalado.", false, false);
        }

        var isVersionKnown = installedVersion.Length > 0;
        return isVersionKnown && availableVersion is not null && VersionComparer.Compare(installedVersion, availableVersion) < 0
            ? new DetectionResult(InstallationState.UpdateAvailable, installedVersion, availableVersion, $"Atualização disponível: {installedVersion} → {availableVersion}.", true, true)
            : new DetectionResult(InstallationState.UpToDate, isVersionKnown ? installedVersion : null, availableVersion, "Produto instalado e atualizado.", true, isVersionKnown);
    }

    private static string? FindRegistryVersion(IReadOnlyList<string> displayNames)
    {
        // Off Windows the registry is skipped and the executable paths decide.
        if (!OperatingSystem.IsWindows() || displayNames.Count == 0)
        {
            return null;
        }

        // Searches 64-bit machine entries, then 32-bit, then the current user. The first match
        // wins, not the highest version.
        foreach (var (hive, view) in new[] { (RegistryHive.LocalMachine, RegistryView.Registry64), (RegistryHive.LocalMachine, RegistryView.Registry32), (RegistryHive.CurrentUser, RegistryView.Default) })
        {
            using var uninstall = RegistryKey.OpenBaseKey(hive, view).OpenSubKey(UninstallKey);
            // A hive without the uninstall key opens as null and is skipped.
            foreach (var name in uninstall?.GetSubKeyNames() ?? [])
            {
                using var entry = uninstall!.OpenSubKey(name);
                // An entry without a string DisplayVersion is passed over and the search
                // continues.
                if (entry?.GetValue("DisplayName") is string displayName
                    && displayNames.Any(candidate => displayName.StartsWith(candidate, StringComparison.OrdinalIgnoreCase))
                    && entry.GetValue("DisplayVersion") is string version)
                {
                    return version;
                }
            }
        }

        return null;
    }

    private static string? FindExecutableVersion(IReadOnlyList<string> executablePaths)
    {
        // Variables such as %ProgramFiles% are expanded, and the first existing file wins.
        var path = executablePaths.Select(System.Environment.ExpandEnvironmentVariables).FirstOrDefault(File.Exists);
        // A file without a version resource gives an empty string, meaning installed with the
        // version unknown.
        return path is null ? null : FileVersionInfo.GetVersionInfo(path).FileVersion ?? string.Empty;
    }
}
