using IxvaRa.Core.Interfaces;

namespace IxvaRa.Infrastructure.Logging;

/// <summary>
/// Appends to the daily file that App and MainWindow write, in their line format.
/// </summary>
public sealed class FileLoggingService : ILogService
{
    /// <summary>
    /// Appends from overlapping calls would overwrite each other, so they take turns.
    /// </summary>
    private static readonly SemaphoreSlim WriteLock = new(1, 1);

    public Task InfoAsync(string message, CancellationToken cancellationToken = default)
        => AppendAsync("INFO", message, cancellationToken);

    public Task ErrorAsync(string message, Exception? exception = null, CancellationToken cancellationToken = default)
        => AppendAsync("ERROR", exception is null ? message : $"{message} {exception}", cancellationToken);

    private static async Task AppendAsync(string level, string message, CancellationToken cancellationToken)
    {
        var path = Path.Combine(AppContext.BaseDirectory, "Logs", $"valsavan-install-{DateTime.Now:yyyy-MM-dd}.log");
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        await WriteLock.WaitAsync(cancellationToken);
        try
        {
            await File.AppendAllTextAsync(path, $"{DateTimeOffset.Now:O} [{level}] {message}{System.Environment.NewLine}", cancellationToken);
        }
        finally
        {
            WriteLock.Release();
        }
    }
}
