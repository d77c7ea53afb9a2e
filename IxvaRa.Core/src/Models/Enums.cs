/*
 * InstallationState lists the stages of handling a product, from detecting through completed,
 * restart-required, canceled or error; OperationOutcome classifies how an operation ended.
 */
namespace IxvaRa.Core.Models;

public enum InstallationState
{
    Detecting,
    NotInstalled,
    UpToDate,
    UpdateAvailable,
    Installing,
    Updating,
    Validating,
    Completed,
    RestartRequired,
    Canceled,
    Error
}

public enum OperationOutcome
{
    Success,
    AlreadyInstalled,
    NoUpdateAvailable,
    Cancelled,
    Blocked,
    Unsupported,
    PackageNotFound,
    NetworkFailure,
    HashFailure,
    CertificateFailure,
    Timeout,
    ValidationFailed,
    UnknownFailure
}
