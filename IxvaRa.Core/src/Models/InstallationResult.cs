/*
 * Reports an install's state and outcome, with optional versions, exit code and reboot flag.
 */
namespace IxvaRa.Core.Models;

public sealed record InstallationResult(
    InstallationState State,
    OperationOutcome Outcome,
    string Message,
    string? InstalledVersion = null,
    string? AvailableVersion = null,
    int? ExitCode = null,
    bool RebootRequired = false);
