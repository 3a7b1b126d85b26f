/*
 * Asks for one organization's general audit log entries as a paginated MediatR query, with an
 * optional search text and action.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MediatR;

namespace MeldaLix.Application.AuditLogs.Queries.GetGeneralAuditLogs;

/// <summary>
/// OrganizationId is the only required value; paging defaults to page 1 of 10.
/// </summary>
public record GetGeneralAuditLogsQuery(
    Guid OrganizationId,
    string? Search = null,
    string? Action = null,
    int PageNumber = 1,
    int PageSize = 10
) : IRequest<PaginatedList<GeneralAuditLogDto>>;
