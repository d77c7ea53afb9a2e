using System.Text;
using IxvaRa.Core.Interfaces;
using IxvaRa.Core.Models;

namespace IxvaRa.Infrastructure.Reporting;

/// <summary>
/// One file a session under Reports, written anew on each call so it covers the session so far.
/// </summary>
public sealed class SessionReportService : ISessionReportService
{
    private readonly string path = Path.Combine(AppContext.BaseDirectory, "Reports", $"sessao-{DateTime.Now:yyyy-MM-dd-HHmmss}.txt");

    public async Task WriteAsync(IReadOnlyCollection<SoftwareProduct> products, EnvironmentStatus environment, CancellationToken cancellationToken = default)
    {
        var report = new StringBuilder()
            .AppendLine($"VALSAVAN Install - relatório da sessão ({DateTimeOffset.Now:O})")
            .AppendLine($"Ambiente: {environment.Message}");
        foreach (var requirement in environment.FailedRequirements)
        {
            report.AppendLine($"  Requisito não atendido: {requirement}");
        }

        report.AppendLine("Aplicativos:");
        foreach (var product in products)
        {
            report.AppendLine($"  {product.Name} ({product.PackageId}): {product.State}, versão {product.Version ?? "não detectada"}");
        }

        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        await File.WriteAllTextAsync(path, report.ToString(), cancellationToken);
    }
}
