using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Infrastructure.ArAnalysis;

/// <summary>
/// Adds the event to the request's own context without saving, so it is written by the caller's
/// SaveChangesAsync together with the change it records. The actor is the signed-in user.
/// </summary>
public class ArSessionEventLogger : IArSessionEventLogger
{
    private readonly IApplicationDbContext _context;
    private readonly IUser _user;
    private readonly TimeProvider _timeProvider;

    public ArSessionEventLogger(IApplicationDbContext context, IUser user, TimeProvider timeProvider)
    {
        _context = context;
        _user = user;
        _timeProvider = timeProvider;
    }

    public Task LogAsync(
        Guid sessionId,
        ArSessionEventType eventType,
        string? stage = null,
        string? fileName = null,
        string? fileStoragePath = null,
        ArSessionFileKind? fileKind = null,
        string? detailsJson = null,
        CancellationToken cancellationToken = default)
    {
        _context.ARAnalysisSessionEvents.Add(new ARAnalysisSessionEvent
        {
            Id = Guid.NewGuid(),
            SessionId = sessionId,
            EventType = eventType,
            Stage = stage,
            ActorUserId = Guid.TryParse(_user.Id, out var userId) ? userId : null,
            OccurredAt = _timeProvider.GetUtcNow(),
            FileName = fileName,
            FileStoragePath = fileStoragePath,
            FileKind = fileKind,
            DetailsJson = detailsJson
        });
        return Task.CompletedTask;
    }
}
