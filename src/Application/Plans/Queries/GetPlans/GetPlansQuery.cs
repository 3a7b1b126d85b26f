using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.Plans.Queries.GetPlans;

/// <summary>
/// One row of the paged plan list, with audit fields inherited from AuditableListItemDto. PayerId
/// and LinkedPayerName are nullable, so a row may carry no payer name. Status uses PayerStatus, the
/// same enum GetPlansQuery filters on.
/// </summary>
public record PlanListItemDto(
    Guid Id,
    string PlanName,
    string State,
    string PlanIdPrefix,
    Guid? PayerId,
    string? LinkedPayerName,
    PlanCategory PlanCategory,
    PlanType PlanType,
    bool OonBenefits,
    bool NsaEligible,
    NsaCategory? NsaCategory,
    PayerStatus Status) : AuditableListItemDto;

/// <param name="SearchFields">
/// Comma-separated list of search field names (multi-field search),
/// e.g., "PlanName,PlanIdPrefix,State"
/// </param>
/// <param name="UnlinkedOnly">
/// When true, restrict to plans whose payer is soft-deleted.
/// </param>
public record GetPlansQuery(
    Guid? PayerId = null,
    PayerStatus? Status = null,
    string? Search = null,
    string? SearchField = null,
    string? SearchFields = null,
    string? SortBy = null,
    string? SortOrder = null,
    Guid? OrganizationId = null,
    bool UnlinkedOnly = false,
    int PageNumber = 1,
    int PageSize = 10) : IRequest<PaginatedList<PlanListItemDto>>;
