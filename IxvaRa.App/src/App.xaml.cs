/*
 * Makes sure only one copy runs, using a named mutex, and registers two last-resort error handlers
 * before normal startup goes on. Exceptions on the UI thread are shown to the user and marked
 * handled, so the app stays open. Exceptions from other threads are only appended to a daily log
 * file beside the executable. The mutex is kept in a field from startup until OnExit disposes it.
 */
using System.IO;
using System.Windows;
using System.Threading;

namespace IxvaRa.App;

public partial class App : Application
{
    private Mutex? productionMutex;

    protected override void OnStartup(StartupEventArgs e)
    {
        // The "Global\" prefix makes the name visible across all sessions on the machine.
        // createdNew is true only in the process that created the mutex.
        productionMutex = new Mutex(initiallyOwned: true, @"Global\IxvaRa.Production", out var createdNew);

        if (!createdNew)
        {
            MessageBox.Show("Outra instância do VALSAVAN Install já está em execução.",
                "VALSAVAN Install", MessageBoxButton.OK, MessageBoxImage.Information);
            Shutdown();
            // Returning here skips handler registration and base.OnStartup for the duplicate
            // instance.
            return;
        }

        DispatcherUnhandledException += OnDispatcherUnhandledException;
        AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

        base.OnStartup(e);
    }

    protected override void OnExit(ExitEventArgs e)
    {
        productionMutex?.Dispose();
        base.OnExit(e);
    }

    private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        MessageBox.Show("O VALSAVAN Install encontrou um erro inesperado e continuará aberto.\n\n" + e.Exception.Message,
            "VALSAVAN Install", MessageBoxButton.OK, MessageBoxImage.Warning);
        // Marking the exception handled stops the dispatcher from ending the process.
        e.Handled = true;
    }

    private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        // There is one file per day, and the startup warnings in MainWindow go to the same path.
        var path = Path.Combine(AppContext.BaseDirectory, "Logs", $"valsavan-install-{DateTime.Now:yyyy-MM-dd}.log");
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.AppendAllText(path, $"{DateTimeOffset.Now:O} [FATAL] {e.ExceptionObject}{Environment.NewLine}");
    }
}
