/*
 * Data-transfer records for a session log: a response pairing an ordered read-only list of events
 * with a read-only list of per-stage summaries.
 */
namespace MeldaLix.Application.InsuranceArAnalysis.Queries.GetSessionLog;

public record ArSessionLogResponseDto(
    IReadOnlyList<ArSessionLogEventDto> Events,
    IReadOnlyList<ArSessionStageSummaryDto> StageSummaries);

public record ArSessionLogEventDto(
    Guid Id,
    string EventType,
    string Stage,
    Guid? ActorUserId,
    string? ActorName,
    string? ActorEmail,
    DateTimeOffset OccurredAt,
    string? FileName,
    string? FileKind,
    string? DetailsJson);

/// <summary>
/// Every count and AcknowledgedAt is nullable, so a null value stays distinct from zero.
/// </summary>
public record ArSessionStageSummaryDto(
    string Stage,
    int? RowsAnalyzed,
    int? RowsFlagged,
    int? RowsCorrected,
    int? RowsFinalized,
    int? ItemsNotFound,
    int? ItemsAdded,
    int? ItemsProcessed,
    DateTimeOffset? AcknowledgedAt);
