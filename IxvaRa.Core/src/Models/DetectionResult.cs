/*
 * Carries the result of checking whether a product is installed, with its versions.
 */
namespace IxvaRa.Core.Models;

public sealed record DetectionResult(
    InstallationState State,
    string? InstalledVersion,
    string? AvailableVersion,
    string Message,
    bool IsInstalled,
    bool IsVersionKnown);
