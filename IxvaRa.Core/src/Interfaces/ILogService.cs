/*
 * Contract for asynchronous logging of info messages and of errors, each error optionally carrying
 * an Exception.
 */
using IxvaRa.Core.Models;

namespace IxvaRa.Core.Interfaces;

public interface ILogService
{
    Task InfoAsync(string message, CancellationToken cancellationToken = default);
    Task ErrorAsync(string message, Exception? exception = null, CancellationToken cancellationToken = default);
}
