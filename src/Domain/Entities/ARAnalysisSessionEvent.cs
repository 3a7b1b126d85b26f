using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Domain.Entities;

/// <summary>
/// One row of a session's history: what happened, at which stage, by whom, and the file involved.
/// </summary>
public class ARAnalysisSessionEvent : BaseAuditableEntity
{
    public Guid SessionId { get; set; }
    public ArSessionEventType EventType { get; set; }
    public string? Stage { get; set; }
    public Guid? ActorUserId { get; set; }
    public DateTimeOffset OccurredAt { get; set; }
    public string? FileName { get; set; }
    public string? FileStoragePath { get; set; }
    public ArSessionFileKind? FileKind { get; set; }
    public string? DetailsJson { get; set; }
}
