using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.Common.Interfaces;

/// <summary>
/// Records AR session lifecycle events for the AR History tab (upload, versions, CSV generations, workflow steps).
/// </summary>
public interface IArSessionEventLogger
{
    /// <summary>
    /// Only the session and event type are required; stage, file details and JSON details are
    /// optional context for the history entry.
    /// </summary>
    Task LogAsync(
        Guid sessionId,
        ArSessionEventType eventType,
        string? stage = null,
        string? fileName = null,
        string? fileStoragePath = null,
        ArSessionFileKind? fileKind = null,
        string? detailsJson = null,
        CancellationToken cancellationToken = default);
}
