using IxvaRa.App.ViewModels;
using IxvaRa.Core.Models;
using IxvaRa.Infrastructure.Detection;
using IxvaRa.Infrastructure.Logging;
using IxvaRa.Infrastructure.Process;
using IxvaRa.Infrastructure.Winget;
using static IxvaRa.Tests.TestSupport;

namespace IxvaRa.Tests;

public class DetectionTests
{
    [Fact]
    public async Task DetectAllAsync_GivesStatesAndVersionsOfEachDetector()
    {
        _ = StubDirectory;
        var viewModel = new MainViewModel();
        var catalog = new Catalog
        {
            Products =
            [
                Product("Test.Managed", paths: ["/no/such/file", ManagedPath]),
                Product("Microsoft.DotNet.Runtime.10", "dotnet", names: ["Microsoft.NETCore.App 10."]),
                Product("Test.Missing", "winget")
            ]
        };
        var log = new FileLoggingService();
        await viewModel.LoadAsync(new CatalogStub(catalog), log);
        var runner = new ProcessRunner();

        await viewModel.DetectAllAsync(new ProductionDetectionService(new RegistryDetectionService(new WingetService(runner, log)), new DotnetRuntimeDetectionService(runner)), log);

        var (managed, runtime, missing) = (viewModel.Products[0], viewModel.Products[1], viewModel.Products[2]);
        Assert.Equal(("Atualização disponível", "1.0.0.0", "2.0", "Atualizar", true), (managed.StateLabel, managed.InstalledVersion, managed.AvailableVersion, managed.ActionLabel, managed.IsActionEnabled));
        Assert.Equal(("Atualizado", System.Environment.Version.ToString()), (runtime.StateLabel, runtime.InstalledVersion));
        Assert.Equal(("Não instalado", "Não identificada", "Indisponível", false), (missing.StateLabel, missing.AvailableVersion, missing.ActionLabel, missing.IsActionEnabled));
        Assert.Equal(1, viewModel.UpdatedCount);
        Assert.Equal(2, viewModel.PendingCount);
    }

    [Fact]
    public void VersionComparer_ComparesDigitRunsWithMissingPartsAsZero()
    {
        Assert.True(VersionComparer.Compare("1.10", "1.9") > 0);
        Assert.Equal(0, VersionComparer.Compare("v1.2-beta3", "1.2.3"));
        Assert.Equal(0, VersionComparer.Compare("1.2", "1.2.0"));
        Assert.True(VersionComparer.Compare(null, "0.1") < 0);
        Assert.Equal(0, VersionComparer.Compare(" ", "0"));
    }

    private sealed class CatalogStub(Catalog catalog) : Core.Interfaces.ICatalogProvider
    {
        public Task<Catalog> LoadAsync(CancellationToken cancellationToken = default) => Task.FromResult(catalog);
    }
}
