using System.ComponentModel;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using IxvaRa.Core.Interfaces;
using IxvaRa.Core.Models;
using IxvaRa.Infrastructure.Process;

namespace IxvaRa.Infrastructure.Environment;

/// <summary>
/// Gathers every requirement in one pass; the window keeps the result to gate installs.
/// </summary>
public sealed class EnvironmentValidationService : IEnvironmentValidationService
{
    private const string WingetSourceHost = "cdn.winget.microsoft.com";
    /// <summary>
    /// 8 GiB, that is 8,589,934,592 bytes.
    /// </summary>
    private const long RequiredFreeBytes = 8L * 1024 * 1024 * 1024;
    private static readonly TimeSpan CheckTimeout = TimeSpan.FromSeconds(10);
    private readonly ProcessRunner processRunner = new();

    public async Task<EnvironmentStatus> ValidateAsync(CancellationToken cancellationToken = default)
    {
        var hasDns = await CheckAsync(async () => (await Dns.GetHostAddressesAsync(WingetSourceHost, cancellationToken)).Length > 0);
        var hasHttps = await CheckAsync(async () =>
        {
            using var client = new HttpClient { Timeout = CheckTimeout };
            // Any HTTP answer, even an error status, counts as reachable; only an exception fails
            // the check.
            using var response = await client.GetAsync($"https://{WingetSourceHost}/", cancellationToken);
            return true;
        });
        // Checks run one after another, and each winget call has its own 10-second limit.
        var version = await RunWingetAsync("--version", cancellationToken);
        var info = await RunWingetAsync("--info", cancellationToken);
        var current = System.Diagnostics.Process.GetCurrentProcess();

        // Free space is read from the drive holding the system folder, such as C:\ for
        // C:\Windows\system32. A null winget result, where winget could not start, makes both
        // winget checks false.
        var status = new EnvironmentStatus(
            IsSupportedWindows: OperatingSystem.IsWindowsVersionAtLeast(10),
            IsX64: RuntimeInformation.OSArchitecture == Architecture.X64,
            HasInternet: NetworkInterface.GetIsNetworkAvailable(),
            HasDns: hasDns,
            HasHttps: hasHttps,
            HasDiskSpace: await CheckAsync(() => Task.FromResult(new DriveInfo(Path.GetPathRoot(System.Environment.SystemDirectory)!).AvailableFreeSpace >= RequiredFreeBytes)),
            HasWinget: version?.ExitCode == 0,
            HasAppInstaller: info?.ExitCode == 0 && info.StandardOutput.Contains("Microsoft.DesktopAppInstaller", StringComparison.OrdinalIgnoreCase),
            IsElevated: System.Environment.IsPrivilegedProcess,
            IsAnotherInstanceRunning: System.Diagnostics.Process.GetProcessesByName(current.ProcessName).Any(process => process.Id != current.Id),
            Message: string.Empty);

        // Message is filled in afterwards because it depends on CanInstall, which reads the other
        // fields.
        return status with
        {
            Message = status.CanInstall
                ? "Ambiente pronto para instalação."
                : "Requisitos não atendidos: " + string.Join(", ", status.FailedRequirements) + "."
        };
    }

    /// <summary>
    /// A check that throws (no DNS, no answer, no drive) counts as failed.
    /// </summary>
    private static async Task<bool> CheckAsync(Func<Task<bool>> check)
    {
        try
        {
            // Catching Exception also catches cancellation, so a cancelled DNS or HTTPS check
            // reads as failed instead of stopping validation.
            return await check();
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Null when winget cannot be started.
    /// </summary>
    private async Task<ProcessResult?> RunWingetAsync(string argument, CancellationToken cancellationToken)
    {
        try
        {
            return await processRunner.RunAsync("winget", [argument], CheckTimeout, cancellationToken);
        }
        catch (Win32Exception)
        {
            return null;
        }
    }
}
