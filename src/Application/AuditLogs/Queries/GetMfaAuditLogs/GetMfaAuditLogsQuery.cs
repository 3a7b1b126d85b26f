/*
 * MediatR query asking for one organization's MFA audit rows as a paginated list of the row
 * record.
 */
using MeldaLix.Application.Common.Models;
using MediatR;

namespace MeldaLix.Application.AuditLogs.Queries.GetMfaAuditLogs;

public record MfaAuditLogListItemDto(
    Guid Id,
    string Action,
    string PerformedByName,
    string PerformedByEmail,
    string TargetName,
    string TargetEmail,
    string? Reason,
    DateTime PerformedAt
);

/// <summary>
/// Defaults: page one, ten rows, no search filter.
/// </summary>
public record GetMfaAuditLogsQuery(
    Guid OrganizationId,
    string? Search = null,
    int PageNumber = 1,
    int PageSize = 10
) : IRequest<PaginatedList<MfaAuditLogListItemDto>>;
