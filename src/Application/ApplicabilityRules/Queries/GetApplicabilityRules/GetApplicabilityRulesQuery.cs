/*
 * Carries the filter, search, sort and paging inputs for listing applicability rules as a MediatR
 * request, whose handler answers with a paginated list of rule DTOs.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.ApplicabilityRules.Queries.GetApplicabilityRules;

/// <summary>
/// Every filter, search and sort option is optional and defaults to null, so callers set only the
/// ones they need; paging defaults to page 1 with 10 items.
/// </summary>
public record GetApplicabilityRulesQuery(
    ApplicabilityPayerCategory? PayerCategory = null,
    bool? IsActive = null,
    string? Search = null,
    string? SearchField = null,
    string? SearchFields = null,
    string? SortBy = null,
    string? SortOrder = null,
    string? FilterDisplayName = null,
    string? FilterResponsiblePayerEntityType = null,
    PlanCategory? FilterResponsiblePlanType = null,
    ApplicabilityFeeScheduleApplied? FilterFeeScheduleApplied = null,
    string? FilterCreatedBy = null,
    DateTime? FilterCreatedFrom = null,
    DateTime? FilterCreatedTo = null,
    int PageNumber = 1,
    int PageSize = 10
) : IRequest<PaginatedList<ApplicabilityRuleDto>>;
