using System.Text.Json;
using IxvaRa.App.ViewModels;
using IxvaRa.Infrastructure.Catalog;
using IxvaRa.Infrastructure.Logging;

namespace IxvaRa.Tests;

public class CatalogTests
{
    [Fact]
    public async Task LoadAsync_ShippedCatalog_ListsEnabledProducts()
    {
        var viewModel = new MainViewModel();

        await viewModel.LoadAsync(new SoftwareCatalogProvider(Path.Combine(AppContext.BaseDirectory, "software-catalog.json")), new FileLoggingService());

        Assert.Equal(["Google Chrome", "7-Zip", "Adobe Acrobat Reader", "Microsoft .NET Desktop Runtime 8"], viewModel.Products.Select(product => product.Name));
        Assert.Equal("4 aplicativos verificados", viewModel.VerificationSummary);
        Assert.Equal(20, viewModel.Products[1].Product.TimeoutMinutes);
        Assert.Equal("dotnet", viewModel.Products[3].Product.DetectionType);
    }

    [Fact]
    public async Task LoadAsync_EntryMissingRequiredField_ThrowsAndLogsError()
    {
        var path = Path.GetTempFileName();
        await File.WriteAllTextAsync(path, """[{ "id": "x", "displayName": "Sem pacote", "enabled": true }]""");

        await Assert.ThrowsAsync<JsonException>(() => new MainViewModel().LoadAsync(new SoftwareCatalogProvider(path), new FileLoggingService()));

        var log = Path.Combine(AppContext.BaseDirectory, "Logs", $"valsavan-install-{DateTime.Now:yyyy-MM-dd}.log");
        Assert.Contains("[ERROR] Falha ao carregar o catálogo. System.Text.Json.JsonException", await File.ReadAllTextAsync(log));
    }
}
