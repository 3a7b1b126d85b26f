/*
 * Immutable record holding one audit entry: affected entity, action, summary, performer and
 * timestamp.
 */
namespace MeldaLix.Application.AuditLogs.Queries.GetGeneralAuditLogs;

public record GeneralAuditLogDto(
    Guid Id,
    string EntityName,
    string EntityId,
    string Action,
    string Summary,
    string PerformedByName,
    string PerformedByEmail,
    DateTime PerformedAt
);
