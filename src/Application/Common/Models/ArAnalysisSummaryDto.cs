namespace MeldaLix.Application.Common.Models;

/// <summary>
/// Heading of a session's analysis report.
/// </summary>
public record ArAnalysisSummaryDto(
    Guid SessionId,
    string SessionName,
    string Status,
    DateTime CreatedAt,
    DateTime? CompletedAt);
