/*
 * Holds the product rows shown by the window and the counts derived from their states. LoadAsync
 * appends one ProductViewModel per catalog entry and subscribes to its change event, so any change
 * on a row re-raises the pending and updated counts. DetectAllAsync walks the rows in order, one
 * detection at a time. InstallAsync lets only one install run at a time through a one-slot
 * semaphore: it sets an in-progress state, installs, then detects again so the row's versions and
 * state come from the fresh detection. ProductViewModel wraps one catalog product and derives its
 * labels, progress value and button enablement from its state and available version.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using IxvaRa.Core.Interfaces;
using IxvaRa.Core.Models;

namespace IxvaRa.App.ViewModels;

public sealed class MainViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// With one slot, a second install waits until the first one releases in its finally block.
    /// Detection does not take this lock.
    /// </summary>
    private readonly SemaphoreSlim operationLock = new(1, 1);

    public ObservableCollection<ProductViewModel> Products { get; } = new();
    public string GeneralMessage { get; private set; } = "Nenhuma ação de instalação foi executada.";
    /// <summary>
    /// Both counts are recomputed on each read and nothing caches them, so every change must raise
    /// their notifications explicitly. For example, rows in UpToDate, Completed and Error give 2
    /// updated and 1 pending. Detecting, Installing, Updating, Validating, RestartRequired and
    /// Canceled count in neither.
    /// </summary>
    public int UpdatedCount => Products.Count(product => product.State is InstallationState.UpToDate or InstallationState.Completed);
    public int PendingCount => Products.Count(product => product.State is InstallationState.NotInstalled or InstallationState.UpdateAvailable or InstallationState.Error);
    public string VerificationSummary => Products.Count == 0 ? "Aguardando catálogo" : $"{Products.Count} aplicativos verificados";

    public async Task LoadAsync(ICatalogProvider catalogProvider, ILogService logService)
    {
        try
        {
            var catalog = await catalogProvider.LoadAsync();
            // Rows are appended and Products is never cleared, so calling this twice duplicates
            // the list.
            foreach (var product in catalog.Products)
            {
                var productViewModel = new ProductViewModel(product);
                productViewModel.PropertyChanged += ProductViewModelOnPropertyChanged;
                Products.Add(productViewModel);
            }

            OnPropertyChanged(nameof(VerificationSummary));
            OnPropertyChanged(nameof(PendingCount));
            OnPropertyChanged(nameof(UpdatedCount));
            await logService.InfoAsync($"Catálogo carregado com {Products.Count} produtos.");
        }
        catch (Exception ex)
        {
            await logService.ErrorAsync("Falha ao carregar o catálogo.", ex);
            // The exception is rethrown so the caller can show the error as well as log it.
            throw;
        }
    }

    public async Task DetectAllAsync(IDetectionService detectionService, ILogService logService, CancellationToken cancellationToken = default)
    {
        foreach (var product in Products)
        {
            try
            {
                // Failures are caught per product, including cancellation, so one bad row is
                // marked and the loop moves on to the next.
                product.State = InstallationState.Detecting;
                var detection = await detectionService.DetectAsync(product.Product, cancellationToken);
                product.ApplyDetection(detection);
                await logService.InfoAsync($"Detecção {product.Product.PackageId}: {detection.State} - {detection.Message}", cancellationToken);
            }
            catch (OperationCanceledException)
            {
                product.State = InstallationState.Canceled;
            }
            catch (Exception ex)
            {
                product.State = InstallationState.Error;
                await logService.ErrorAsync($"Falha na detecção {product.Product.PackageId}.", ex, cancellationToken);
            }
        }

        GeneralMessage = "Detecção concluída. Nenhuma instalação foi iniciada automaticamente.";
        OnPropertyChanged(nameof(GeneralMessage));
        OnPropertyChanged(nameof(PendingCount));
        OnPropertyChanged(nameof(UpdatedCount));
    }

    public async Task InstallAsync(ProductViewModel product, IInstallationService installationService, IDetectionService detectionService, ILogService logService, CancellationToken cancellationToken = default)
    {
        // The wait sits outside the try block, so Release runs only after the slot was acquired. A
        // cancellation while waiting leaves the row unchanged and propagates to the caller.
        await operationLock.WaitAsync(cancellationToken);

        try
        {
            // UpdateAvailable becomes Updating; any other state, such as Error on a retry, becomes
            // Installing.
            product.State = product.State == InstallationState.UpdateAvailable
                ? InstallationState.Updating
                : InstallationState.Installing;

            var result = await installationService.InstallAsync(product.Product, cancellationToken: cancellationToken);
            // The result's state is shown first and then replaced by whatever the fresh detection
            // reports.
            product.State = result.State;
            var detection = await detectionService.DetectAsync(product.Product, cancellationToken);
            product.ApplyDetection(detection);
            GeneralMessage = result.Message;
            OnPropertyChanged(nameof(GeneralMessage));
            OnPropertyChanged(nameof(PendingCount));
            OnPropertyChanged(nameof(UpdatedCount));
            await logService.InfoAsync($"Resultado {product.Product.PackageId}: {result.Outcome} - {result.Message}");
        }
        catch (OperationCanceledException)
        {
            product.State = InstallationState.Canceled;
            GeneralMessage = "Operação cancelada entre instalações.";
            OnPropertyChanged(nameof(GeneralMessage));
        }
        catch (Exception ex)
        {
            product.State = InstallationState.Error;
            GeneralMessage = ex.Message;
            OnPropertyChanged(nameof(GeneralMessage));
            await logService.ErrorAsync($"Falha na instalação {product.Product.PackageId}.", ex);
        }
        finally
        {
            operationLock.Release();
        }
    }

    public void RequestVerification()
    {
        GeneralMessage = "Verificação solicitada. O ambiente e os aplicativos estão sendo verificados novamente.";
        OnPropertyChanged(nameof(GeneralMessage));
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// The sender and the property name are ignored, so any change on any row re-raises both
    /// counts.
    /// </summary>
    private void ProductViewModelOnPropertyChanged(object? sender, PropertyChangedEventArgs eventArgs)
    {
        OnPropertyChanged(nameof(PendingCount));
        OnPropertyChanged(nameof(UpdatedCount));
    }

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

public sealed class ProductViewModel : INotifyPropertyChanged
{
    private readonly SoftwareProduct product;
    private InstallationState state;
    private string installedVersion;
    private string availableVersion;

    public ProductViewModel(SoftwareProduct product)
    {
        this.product = product;
        state = product.State;
        // A null catalog version shows as a placeholder text until detection replaces it.
        installedVersion = product.Version ?? "Não detectada";
        // After detection, a missing available version becomes the "Não identificada" text, which
        // IsActionEnabled and ActionLabel compare against.
        availableVersion = "Consultando winget";
    }

    public string Name => product.Name;
    public string Publisher => product.Publisher;
    public string Description => product.Description;
    public string IconKey => product.IconKey;
    public string InstalledVersion => installedVersion;
    public string AvailableVersion => availableVersion;
    /// <summary>
    /// These are fixed values, not measured progress: 35 for any in-progress state, 100 when
    /// finished, and 0 otherwise.
    /// </summary>
    public double ProgressValue => State switch
    {
        InstallationState.Detecting or InstallationState.Installing or InstallationState.Updating or InstallationState.Validating => 35,
        InstallationState.Completed or InstallationState.UpToDate => 100,
        _ => 0
    };
    /// <summary>
    /// Example: a NotInstalled row whose detection returned no available version holds the "Não
    /// identificada" text. Its button is disabled and the label reads "Indisponível".
    /// </summary>
    public bool IsActionEnabled => State is InstallationState.UpdateAvailable or InstallationState.Error
        || (State == InstallationState.NotInstalled && AvailableVersion != "Não identificada");

    public string ActionLabel => State switch
    {
        InstallationState.NotInstalled => AvailableVersion == "Não identificada" ? "Indisponível" : "Instalar",
        InstallationState.UpdateAvailable => "Atualizar",
        InstallationState.Error => "Tentar novamente",
        InstallationState.UpToDate => "Atualizado",
        InstallationState.Completed => "Concluído",
        InstallationState.Installing => "Instalando",
        InstallationState.Updating => "Atualizando",
        InstallationState.Validating => "Validando",
        InstallationState.RestartRequired => "Reinicialização necessária",
        InstallationState.Canceled => "Cancelado",
        _ => "Verificando"
    };

    public event PropertyChangedEventHandler? PropertyChanged;

    public InstallationState State
    {
        get => state;
        set
        {
            // Assigning the same state raises nothing. That is why ApplyDetection raises the
            // version-dependent properties itself.
            if (state == value)
                return;

            state = value;
            OnPropertyChanged(nameof(State));
            OnPropertyChanged(nameof(StateLabel));
            OnPropertyChanged(nameof(ProgressValue));
            OnPropertyChanged(nameof(IsActionEnabled));
            OnPropertyChanged(nameof(ActionLabel));
        }
    }

    public SoftwareProduct Product => product;

    public void ApplyDetection(DetectionResult detection)
    {
        installedVersion = detection.InstalledVersion ?? "Não detectada";
        availableVersion = detection.AvailableVersion ?? "Não identificada";
        // If the detected state equals the current one, this setter raises nothing, so the
        // version-dependent properties are raised explicitly below.
        State = detection.State;
        OnPropertyChanged(nameof(InstalledVersion));
        OnPropertyChanged(nameof(AvailableVersion));
        OnPropertyChanged(nameof(IsActionEnabled));
        OnPropertyChanged(nameof(ActionLabel));
    }

    /// <summary>
    /// Detecting has its own text here, while ActionLabel covers it only through its fallback.
    /// Unlisted states fall back to the enum name.
    /// </summary>
    public string StateLabel => State switch
    {
        InstallationState.Detecting => "Verificando",
        InstallationState.NotInstalled => "Não instalado",
        InstallationState.UpToDate => "Atualizado",
        InstallationState.UpdateAvailable => "Atualização disponível",
        InstallationState.Installing => "Instalando",
        InstallationState.Updating => "Atualizando",
        InstallationState.Validating => "Validando",
        InstallationState.Completed => "Concluído",
        InstallationState.RestartRequired => "Reinicialização necessária",
        InstallationState.Canceled => "Cancelado",
        InstallationState.Error => "Erro",
        _ => State.ToString()
    };

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
