using IxvaRa.Core.Interfaces;
using IxvaRa.Core.Models;

namespace IxvaRa.Infrastructure.Installation;

/// <summary>
/// Installs one product in order: detect, stop if already current, check the package exists, run
/// winget, map the exit code, then detect again to confirm.
/// </summary>
public sealed class ProductionInstallationService(IWingetService wingetService, IDetectionService detectionService, ILogService logService) : IInstallationService
{
    /// <summary>
    /// winget's failure exit codes; any other non-zero code is an UnknownFailure.
    /// </summary>
    private static readonly Dictionary<int, (InstallationState State, OperationOutcome Outcome, string Text)> FailureCodes = new()
    {
        [-1978335189] = (InstallationState.UpToDate, OperationOutcome.NoUpdateAvailable, "nenhuma atualização aplicável"),
        [-1978335153] = (InstallationState.UpToDate, OperationOutcome.NoUpdateAvailable, "a versão disponível não é mais nova"),
        [-1978335135] = (InstallationState.UpToDate, OperationOutcome.AlreadyInstalled, "o pacote já está instalado"),
        [-1978334963] = (InstallationState.UpToDate, OperationOutcome.AlreadyInstalled, "o instalador informa que já está instalado"),
        [-1978335212] = (InstallationState.Error, OperationOutcome.PackageNotFound, "pacote não encontrado"),
        [-1978335224] = (InstallationState.Error, OperationOutcome.NetworkFailure, "falha no download"),
        [-1978334969] = (InstallationState.Error, OperationOutcome.NetworkFailure, "o instalador está sem rede"),
        [-1978335215] = (InstallationState.Error, OperationOutcome.HashFailure, "o hash do instalador não confere"),
        [-1978335138] = (InstallationState.Error, OperationOutcome.CertificateFailure, "o certificado não confere"),
        [-1978335187] = (InstallationState.Error, OperationOutcome.CertificateFailure, "a verificação de segurança do instalador falhou"),
        [-1978334961] = (InstallationState.Error, OperationOutcome.Blocked, "instalação bloqueada por política"),
        [-1978335174] = (InstallationState.Error, OperationOutcome.Blocked, "instalação bloqueada pela Política de Grupo"),
        [-1978335227] = (InstallationState.Canceled, OperationOutcome.Cancelled, "operação interrompida"),
        [-1978334964] = (InstallationState.Canceled, OperationOutcome.Cancelled, "instalação cancelada pelo usuário")
    };

    public async Task<InstallationResult> InstallAsync(SoftwareProduct product, DetectionResult? currentDetection = null, CancellationToken cancellationToken = default)
    {
        // A caller may pass a detection it already has to skip this one.
        var detection = currentDetection ?? await detectionService.DetectAsync(product, cancellationToken);
        // Only UpToDate stops here; NotInstalled, UpdateAvailable and every other state go on to
        // install.
        if (detection.State == InstallationState.UpToDate)
        {
            return new InstallationResult(InstallationState.UpToDate, OperationOutcome.AlreadyInstalled, $"{product.Name} já está atualizado.", detection.InstalledVersion, detection.AvailableVersion);
        }

        // Checked before running winget, so a missing package gives PackageNotFound without
        // starting an installer.
        if (!await wingetService.IsPackageAvailableAsync(product.PackageId, cancellationToken))
        {
            return new InstallationResult(InstallationState.Error, OperationOutcome.PackageNotFound, $"{product.Name}: o pacote {product.PackageId} não foi encontrado no winget.");
        }

        // Upgrade is used only when an update was detected; any other state installs.
        var upgrade = detection.State == InstallationState.UpdateAvailable;
        // A missing locale is passed as an empty string. A TimeoutMinutes of 20 gives a 20-minute
        // limit.
        var result = await wingetService.InstallOrUpgradeAsync(product.PackageId, product.PreferredScope, product.Locale ?? string.Empty, upgrade, TimeSpan.FromMinutes(product.TimeoutMinutes), cancellationToken);
        // Order matters: a timeout wins over a reboot request, and a reboot request counts as
        // Success whatever the exit code.
        if (result.TimedOut)
        {
            return new InstallationResult(InstallationState.Error, OperationOutcome.Timeout, $"{product.Name}: tempo limite de {product.TimeoutMinutes} minutos esgotado.");
        }

        if (result.RebootRequired)
        {
            return new InstallationResult(InstallationState.RestartRequired, OperationOutcome.Success, $"{product.Name}: reinicialização necessária para concluir (código {result.ExitCode}).", ExitCode: result.ExitCode, RebootRequired: true);
        }

        if (result.ExitCode != 0)
        {
            // An unlisted code becomes Error with UnknownFailure.
            var (state, outcome, text) = FailureCodes.GetValueOrDefault(result.ExitCode, (InstallationState.Error, OperationOutcome.UnknownFailure, "falha desconhecida"));
            // Standard error goes only to the log; the returned message carries the text and the
            // code.
            await logService.ErrorAsync($"winget {product.PackageId}: {text} (código {result.ExitCode}). {result.StandardError}", cancellationToken: cancellationToken);
            return new InstallationResult(state, outcome, $"{product.Name}: {text} (código {result.ExitCode}).", ExitCode: result.ExitCode);
        }

        // Exit code 0 alone is not enough: the product must be detected as installed, or the
        // result is ValidationFailed.
        var after = await detectionService.DetectAsync(product, cancellationToken);
        return after.IsInstalled
            ? new InstallationResult(InstallationState.Completed, OperationOutcome.Success, $"{product.Name} {(upgrade ? "atualizado" : "instalado")} com sucesso.", after.InstalledVersion, after.AvailableVersion, 0)
            : new InstallationResult(InstallationState.Error, OperationOutcome.ValidationFailed, $"{product.Name}: o winget concluiu, mas o produto não foi detectado.", ExitCode: 0);
    }
}
