/*
 * Records the result of each pre-install environment check. From those flags it derives whether
 * installing may proceed and which checks failed.
 */
namespace IxvaRa.Core.Models;

public sealed record EnvironmentStatus(
    bool IsSupportedWindows,
    bool IsX64,
    bool HasInternet,
    bool HasDns,
    bool HasHttps,
    bool HasDiskSpace,
    bool HasWinget,
    bool HasAppInstaller,
    bool IsElevated,
    bool IsAnotherInstanceRunning,
    string Message)
{
    /// <summary>
    /// True only when all nine checks pass and no other instance is running, so any single failing
    /// flag blocks installation.
    /// </summary>
    public bool CanInstall =>
        IsSupportedWindows &&
        IsX64 &&
        HasInternet &&
        HasDns &&
        HasHttps &&
        HasDiskSpace &&
        HasWinget &&
        HasAppInstaller &&
        IsElevated &&
        !IsAnotherInstanceRunning;

    /// <summary>
    /// Pairs each flag with a Portuguese label and keeps only the unmet ones, returning their
    /// labels in check order. The instance flag is negated, so a running instance counts as a
    /// failure. The list is empty exactly when CanInstall is true.
    /// </summary>
    public IReadOnlyList<string> FailedRequirements =>
        new (bool Ok, string Name)[]
        {
            (IsSupportedWindows, "Windows 10 ou Windows 11"),
            (IsX64, "sistema operacional x64"),
            (HasInternet, "conexão com a internet"),
            (HasDns, "resolução DNS"),
            (HasHttps, "acesso HTTPS ao winget"),
            (HasDiskSpace, "8 GB livres na unidade do sistema"),
            (HasWinget, "winget"),
            (HasAppInstaller, "Microsoft App Installer funcional"),
            (IsElevated, "permissão administrativa"),
            (!IsAnotherInstanceRunning, "outra instância do VALSAVAN Install")
        }
        .Where(requirement => !requirement.Ok)
        .Select(requirement => requirement.Name)
        .ToArray();
}
