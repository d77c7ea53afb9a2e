/*
 * Builds the infrastructure services directly and drives the view model through three flows. On
 * load, it finds the catalog file, loads it, validates the environment and runs detection for
 * every product. The re-check button repeats validation and detection but does not reload the
 * catalog. Installing a product is refused until environment validation has succeeded. An install
 * then builds fresh winget, detection and installation services, runs through the view model and
 * writes a session report covering every product. Startup also prepares the logo, turning its
 * near-white pixels transparent.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using IxvaRa.App.ViewModels;
using IxvaRa.Core.Models;
using IxvaRa.Infrastructure.Catalog;
using IxvaRa.Infrastructure.Detection;
using IxvaRa.Infrastructure.Environment;
using IxvaRa.Infrastructure.Installation;
using IxvaRa.Infrastructure.Logging;
using IxvaRa.Infrastructure.Process;
using IxvaRa.Infrastructure.Reporting;
using IxvaRa.Infrastructure.Winget;
using System.IO;
using System.Windows.Media;

namespace IxvaRa.App;

public partial class MainWindow : Window
{
    private readonly MainViewModel viewModel = new();
    private readonly FileLoggingService logService = new();
    private readonly ProcessRunner processRunner = new();
    private readonly EnvironmentValidationService environmentValidationService = new();
    private readonly SessionReportService sessionReportService = new();
    /// <summary>
    /// This stays null until the first ValidateAsync completes, and the install handler treats null
    /// as "validation not finished". If a later validation throws, the previous value is kept.
    /// </summary>
    private EnvironmentStatus? environmentStatus;

    public MainWindow()
    {
        InitializeComponent();
        DataContext = viewModel;
        Loaded += OnLoaded;
        ConfigureBrandAssets();
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        // VerifyAsync catches failures from its own steps, so this async void handler does not
        // normally pass them to the dispatcher handler.
        await VerifyAsync(loadCatalog: true);
    }

    /// <summary>
    /// Shared by OnLoaded and "Verificar novamente": validates the machine and detects every
    /// product, and shows any failure.
    /// </summary>
    private async Task VerifyAsync(bool loadCatalog)
    {
        try
        {
            // Only the first load reads the catalog, because LoadAsync appends to Products and a
            // second load would duplicate every row.
            if (loadCatalog)
            {
                var catalogPath = ResolveCatalogPath(AppContext.BaseDirectory);
                await viewModel.LoadAsync(new SoftwareCatalogProvider(catalogPath), logService);
            }

            // The status is stored before detection runs, so the install check sees the new result
            // even if detection later fails.
            environmentStatus = await environmentValidationService.ValidateAsync();
            // Each verification builds new winget and detection instances; only processRunner and
            // logService are shared between runs.
            var wingetService = new WingetService(processRunner, logService);
            var detectionService = new ProductionDetectionService(
                new RegistryDetectionService(wingetService),
                new DotnetRuntimeDetectionService(processRunner));
            await viewModel.DetectAllAsync(detectionService, logService);
        }
        catch (Exception ex)
        {
            // Failures from catalog loading, validation or detection all end here. A catalog
            // failure has already been logged once by the view model before it was rethrown.
            await logService.ErrorAsync("Falha na inicialização do catálogo.", ex);
            MessageBox.Show(
                "Não foi possível carregar a lista de aplicativos.\n\n" + ex.Message,
                "VALSAVAN Install",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
    }

    private static string ResolveCatalogPath(string baseDirectory)
    {
        string[] candidates =
        {
            Path.Combine(baseDirectory, "software-catalog.json"),
            Path.Combine(baseDirectory, "Catalog", "catalog.json")
        };

        // The first path that exists wins, so a root software-catalog.json takes priority over
        // Catalog\catalog.json. When neither exists, the exception reports the first path.
        return candidates.FirstOrDefault(File.Exists)
            ?? throw new FileNotFoundException("Catálogo local não encontrado.", candidates[0]);
    }

    private void ConfigureBrandAssets()
    {
        var logoPath = Path.Combine(AppContext.BaseDirectory, "Assets", "Logomarca.png");
        var iconPath = Path.Combine(AppContext.BaseDirectory, "Assets", "icone.png");

        // Separate try blocks let the icon load even if the logo fails. On failure the placeholder
        // stays visible and the problem only goes to the log.
        try
        {
            if (File.Exists(logoPath))
            {
                BrandImage.Source = LoadBrandImageWithoutWhiteBackground(logoPath);
                BrandImage.Visibility = Visibility.Visible;
                BrandPlaceholder.Visibility = Visibility.Collapsed;
            }
        }
        catch (Exception ex)
        {
            AppendStartupWarning("Não foi possível carregar a logomarca: " + ex.Message);
        }

        try
        {
            if (File.Exists(iconPath))
            {
                Icon = new BitmapImage(new Uri(iconPath));
            }
        }
        catch (Exception ex)
        {
            AppendStartupWarning("Não foi possível carregar o ícone: " + ex.Message);
        }
    }

    private static void AppendStartupWarning(string message)
    {
        var path = Path.Combine(AppContext.BaseDirectory, "Logs", $"valsavan-install-{DateTime.Now:yyyy-MM-dd}.log");
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.AppendAllText(path, $"{DateTimeOffset.Now:O} [WARNING] {message}{Environment.NewLine}");
    }

    private static BitmapSource LoadBrandImageWithoutWhiteBackground(string path)
    {
        using var stream = File.OpenRead(path);
        var source = new BitmapImage();
        source.BeginInit();
        // OnLoad decodes the whole image during EndInit, so the stream can be disposed when the
        // method returns. Freeze makes the bitmap read-only.
        source.CacheOption = BitmapCacheOption.OnLoad;
        source.StreamSource = stream;
        source.EndInit();
        source.Freeze();

        // Four bytes per pixel; a 200x100 image gives 80,000 bytes with a stride of 800. The bytes
        // are read as blue, green, red, alpha, which matches the Bgra32 format passed to Create
        // below; a PNG that decodes in another format (24-bit, paletted, no alpha) is converted to
        // it first.
        var converted = new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0);
        // The buffer size uses the source dimensions, which the converted bitmap shares.
        var pixels = new byte[source.PixelWidth * source.PixelHeight * 4];
        converted.CopyPixels(pixels, source.PixelWidth * 4, 0);

        for (var index = 0; index < pixels.Length; index += 4)
        {
            var blue = pixels[index];
            var green = pixels[index + 1];
            var red = pixels[index + 2];
            // All three channels must reach 245. Pure white (255,255,255) and (250,248,246) become
            // transparent, while (244,255,255) keeps its alpha. Only the alpha byte changes; the
            // colour bytes stay as they are.
            if (red >= 245 && green >= 245 && blue >= 245)
            {
                pixels[index + 3] = 0;
            }
        }

        // The source DPI is reused so the rebuilt image has the same display size as the decoded
        // logo.
        var transparentSource = BitmapSource.Create(
            source.PixelWidth,
            source.PixelHeight,
            source.DpiX,
            source.DpiY,
            PixelFormats.Bgra32,
            null,
            pixels,
            source.PixelWidth * 4);
        transparentSource.Freeze();
        return transparentSource;
    }

    private async void VerifyAgainClick(object sender, RoutedEventArgs e)
    {
        // The message is set before the checks are awaited, so it shows while they run.
        viewModel.RequestVerification();
        await VerifyAsync(loadCatalog: false);
    }

    private async void InstallProductClick(object sender, RoutedEventArgs e)
    {
        // Each row's button has its ProductViewModel as DataContext; any other sender is ignored.
        if (sender is not FrameworkElement { DataContext: ProductViewModel product })
        {
            return;
        }

        if (environmentStatus is null || !environmentStatus.CanInstall)
        {
            // When validation failed, each failed requirement is listed on its own line, prefixed
            // with a bullet.
            var blockedMessage = environmentStatus is null
                ? "A validação do ambiente ainda não foi concluída."
                : string.Join(Environment.NewLine, environmentStatus.FailedRequirements.Select(requirement => "• " + requirement));
            MessageBox.Show(
                "A instalação está bloqueada porque os requisitos do ambiente não foram atendidos.\n\n" + blockedMessage,
                "VALSAVAN Install", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        var winget = new WingetService(processRunner, logService);
        var detection = new ProductionDetectionService(
            new RegistryDetectionService(winget),
            new DotnetRuntimeDetectionService(processRunner));
        var installation = new ProductionInstallationService(winget, detection, logService);

        // InstallAsync catches its own failures, so the report below is also written after a
        // failed or canceled install.
        await viewModel.InstallAsync(product, installation, detection, logService);

        // The report carries each product's current state and installed version.
        var sessionProducts = viewModel.Products.Select(item => new SoftwareProduct
        {
            Id = item.Product.Id,
            Name = item.Name,
            PackageId = item.Product.PackageId,
            Provider = item.Product.Provider,
            Publisher = item.Publisher,
            Description = item.Description,
            IconKey = item.IconKey,
            Version = item.InstalledVersion,
            State = item.State
        }).ToArray();
        // environmentStatus cannot be null here, because the earlier check returns when it is.
        await sessionReportService.WriteAsync(sessionProducts, environmentStatus);
    }
}
