using IxvaRa.Core.Interfaces;
using IxvaRa.Infrastructure.Process;

namespace IxvaRa.Infrastructure.Winget;

public sealed class WingetService(ProcessRunner processRunner, ILogService logService) : IWingetService
{
    private static readonly TimeSpan QueryTimeout = TimeSpan.FromMinutes(2);

    /// <summary>
    /// MSI's 3010 and 1641, then winget's reboot required to finish, for install and initiated.
    /// </summary>
    private static readonly int[] RebootExitCodes = [3010, 1641, -1978334967, -1978334966, -1978334965];

    public async Task<bool> IsPackageAvailableAsync(string packageId, CancellationToken cancellationToken = default)
        => (await ShowAsync(packageId, cancellationToken)).ExitCode == 0;

    /// <summary>
    /// The value of the "Version:" line of winget show; null when the package is not found.
    /// </summary>
    public async Task<string?> GetAvailableVersionAsync(string packageId, CancellationToken cancellationToken = default)
    {
        var result = await ShowAsync(packageId, cancellationToken);
        return result.ExitCode != 0
            ? null
            : result.StandardOutput.Split('\n')
                .Select(line => line.Trim())
                .FirstOrDefault(line => line.StartsWith("Version:", StringComparison.Ordinal))?["Version:".Length..].Trim();
    }

    public async Task<WingetOperationResult> InstallOrUpgradeAsync(string packageId, string preferredScope, string locale, bool upgrade, TimeSpan timeout, CancellationToken cancellationToken = default)
    {
        List<string> arguments = [upgrade ? "upgrade" : "install", "--id", packageId, "--exact", "--scope", preferredScope];
        if (!string.IsNullOrWhiteSpace(locale))
        {
            arguments.AddRange(["--locale", locale]);
        }

        arguments.AddRange(["--silent", "--accept-package-agreements", "--accept-source-agreements", "--disable-interactivity"]);
        await logService.InfoAsync("winget " + string.Join(' ', arguments), cancellationToken);
        var result = await processRunner.RunAsync("winget", arguments, timeout, cancellationToken);
        await logService.InfoAsync($"winget {arguments[0]} {packageId}: código de saída {result.ExitCode}{(result.TimedOut ? " (tempo esgotado)" : "")}.", cancellationToken);
        return new WingetOperationResult(result.ExitCode, result.StandardOutput, result.StandardError, result.TimedOut, RebootExitCodes.Contains(result.ExitCode));
    }

    private Task<ProcessResult> ShowAsync(string packageId, CancellationToken cancellationToken)
        => processRunner.RunAsync("winget", ["show", "--id", packageId, "--exact", "--accept-source-agreements", "--disable-interactivity"], QueryTimeout, cancellationToken);
}
