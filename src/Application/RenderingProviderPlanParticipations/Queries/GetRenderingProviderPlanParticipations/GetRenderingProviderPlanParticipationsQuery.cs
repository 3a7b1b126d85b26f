/*
 * Carries the criteria for listing rendering provider plan participations as a MediatR request
 * whose handler answers with one page of list item DTOs.
 */
using MediatR;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.RenderingProviderPlanParticipations.Queries.GetRenderingProviderPlanParticipations;

/// <summary>
/// Every parameter has a default, with the filters null and paging set to page 1 of 10 items, so
/// the query can be sent with no arguments; being a record, it compares by value.
/// </summary>
public record GetRenderingProviderPlanParticipationsQuery(
    Guid? EntityProviderId = null,
    Guid? PlanId = null,
    bool? IsActive = null,
    string? Search = null,
    string? SearchField = null,
    string? SearchFields = null,
    string? SortBy = null,
    string? SortOrder = null,
    // Dedicated grid filter params
    string? FilterProvider = null,
    string? FilterPlan = null,
    ParticipationStatus? FilterParticipationStatus = null,
    ParticipationSource? FilterSource = null,
    DateTime? FilterEffectiveFromStart = null,
    DateTime? FilterEffectiveFromEnd = null,
    DateTime? FilterEffectiveToStart = null,
    DateTime? FilterEffectiveToEnd = null,
    string? FilterCreatedBy = null,
    DateTime? FilterCreatedFrom = null,
    DateTime? FilterCreatedTo = null,
    int PageNumber = 1,
    int PageSize = 10) : IRequest<Common.Models.PaginatedList<RenderingProviderPlanParticipationListItemDto>>;
