using IxvaRa.App.ViewModels;
using IxvaRa.Core.Interfaces;
using IxvaRa.Core.Models;
using IxvaRa.Infrastructure.Detection;
using IxvaRa.Infrastructure.Installation;
using IxvaRa.Infrastructure.Logging;
using IxvaRa.Infrastructure.Process;
using IxvaRa.Infrastructure.Reporting;
using IxvaRa.Infrastructure.Winget;
using static IxvaRa.Tests.TestSupport;

namespace IxvaRa.Tests;

public class InstallationTests
{
    [Fact]
    public async Task InstallAsync_UpdateAvailable_UpgradesThroughWinget()
    {
        var log = new FileLoggingService();
        var runner = new ProcessRunner();
        var winget = new WingetService(runner, log);
        var detection = new ProductionDetectionService(new RegistryDetectionService(winget), new DotnetRuntimeDetectionService(runner));
        var product = new ProductViewModel(Product("Test.Managed", paths: [ManagedPath]));
        product.ApplyDetection(await detection.DetectAsync(product.Product));
        var viewModel = new MainViewModel();

        await viewModel.InstallAsync(product, new ProductionInstallationService(winget, detection, log), detection, log);

        Assert.Contains("upgrade Test.Managed 2.0", await File.ReadAllLinesAsync(Path.Combine(StubDirectory, "installed")));
        Assert.Equal("Test.Managed atualizado com sucesso.", viewModel.GeneralMessage);
    }

    [Theory]
    [InlineData(InstallationState.UpToDate, true, 0, false, false, true, InstallationState.UpToDate, OperationOutcome.AlreadyInstalled)]
    [InlineData(InstallationState.NotInstalled, false, 0, false, false, true, InstallationState.Error, OperationOutcome.PackageNotFound)]
    [InlineData(InstallationState.NotInstalled, true, -1, true, false, false, InstallationState.Error, OperationOutcome.Timeout)]
    [InlineData(InstallationState.NotInstalled, true, 3010, false, true, true, InstallationState.RestartRequired, OperationOutcome.Success)]
    [InlineData(InstallationState.UpdateAvailable, true, -1978335189, false, false, true, InstallationState.UpToDate, OperationOutcome.NoUpdateAvailable)]
    [InlineData(InstallationState.NotInstalled, true, -1978335135, false, false, true, InstallationState.UpToDate, OperationOutcome.AlreadyInstalled)]
    [InlineData(InstallationState.NotInstalled, true, -1978335212, false, false, false, InstallationState.Error, OperationOutcome.PackageNotFound)]
    [InlineData(InstallationState.NotInstalled, true, -1978334969, false, false, false, InstallationState.Error, OperationOutcome.NetworkFailure)]
    [InlineData(InstallationState.NotInstalled, true, -1978335215, false, false, false, InstallationState.Error, OperationOutcome.HashFailure)]
    [InlineData(InstallationState.NotInstalled, true, -1978335187, false, false, false, InstallationState.Error, OperationOutcome.CertificateFailure)]
    [InlineData(InstallationState.NotInstalled, true, -1978335174, false, false, false, InstallationState.Error, OperationOutcome.Blocked)]
    [InlineData(InstallationState.NotInstalled, true, -1978334964, false, false, false, InstallationState.Canceled, OperationOutcome.Cancelled)]
    [InlineData(InstallationState.NotInstalled, true, 5, false, false, true, InstallationState.Error, OperationOutcome.UnknownFailure)]
    [InlineData(InstallationState.UpdateAvailable, true, 0, false, false, true, InstallationState.Completed, OperationOutcome.Success)]
    [InlineData(InstallationState.NotInstalled, true, 0, false, false, false, InstallationState.Error, OperationOutcome.ValidationFailed)]
    public async Task InstallAsync_MapsWingetResults(InstallationState before, bool available, int exitCode, bool timedOut, bool reboot, bool installedAfter, InstallationState state, OperationOutcome outcome)
    {
        var winget = new WingetStub(available, new WingetOperationResult(exitCode, "", "erro", timedOut, reboot));
        var detection = new DetectionStub(new DetectionResult(InstallationState.UpToDate, "1.0", "1.0", "", installedAfter, installedAfter));
        var service = new ProductionInstallationService(winget, detection, new FileLoggingService());

        var result = await service.InstallAsync(Product("Test.Mapped"), new DetectionResult(before, null, "1.0", "", false, false));

        Assert.Equal((state, outcome), (result.State, result.Outcome));
        bool? upgrade = before != InstallationState.UpToDate && available ? before == InstallationState.UpdateAvailable : null;
        Assert.Equal(upgrade, winget.Upgrade);
        if (exitCode is not (0 or -1))
        {
            Assert.Contains($"(código {exitCode})", result.Message);
        }
    }

    [Fact]
    public async Task SessionReport_NamesEachProductAndFailedRequirement()
    {
        var environment = new EnvironmentStatus(false, true, true, false, true, true, true, true, true, false, "Requisitos não atendidos.");
        var service = new SessionReportService();
        var before = Directory.Exists(Path.Combine(AppContext.BaseDirectory, "Reports")) ? Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Reports")) : [];

        await service.WriteAsync([Product("Report.One"), Product("Report.Two")], environment);

        var report = await File.ReadAllTextAsync(Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Reports")).Except(before).Single());
        Assert.All(["Report.One", "Report.Two", "Windows 10 ou Windows 11", "resolução DNS"], text => Assert.Contains(text, report));
    }

    private sealed class WingetStub(bool available, WingetOperationResult result) : IWingetService
    {
        public bool? Upgrade { get; private set; }
        public Task<bool> IsPackageAvailableAsync(string packageId, CancellationToken cancellationToken = default) => Task.FromResult(available);
        public Task<string?> GetAvailableVersionAsync(string packageId, CancellationToken cancellationToken = default) => Task.FromResult<string?>(null);

        public Task<WingetOperationResult> InstallOrUpgradeAsync(string packageId, string preferredScope, string locale, bool upgrade, TimeSpan timeout, CancellationToken cancellationToken = default)
        {
            Upgrade = upgrade;
            return Task.FromResult(result);
        }
    }

    private sealed class DetectionStub(DetectionResult result) : IDetectionService
    {
        public Task<DetectionResult> DetectAsync(SoftwareProduct product, CancellationToken cancellationToken = default) => Task.FromResult(result);
    }
}
