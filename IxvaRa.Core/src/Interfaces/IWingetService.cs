/*
 * Contract for winget package operations: checking whether a package id is available, reading its
 * available version, which may be null, and installing or upgrading it with a scope, locale and
 * timeout.
 */
namespace IxvaRa.Core.Interfaces;

public interface IWingetService
{
    Task<bool> IsPackageAvailableAsync(string packageId, CancellationToken cancellationToken = default);
    Task<string?> GetAvailableVersionAsync(string packageId, CancellationToken cancellationToken = default);
    Task<WingetOperationResult> InstallOrUpgradeAsync(string packageId, string preferredScope, string locale, bool upgrade, TimeSpan timeout, CancellationToken cancellationToken = default);
}
/// <summary>
/// Outcome of an install or upgrade: the exit code, both output streams, and timeout and reboot
/// flags.
/// </summary>
public sealed record WingetOperationResult(int ExitCode, string StandardOutput, string StandardError, bool TimedOut, bool RebootRequired);
