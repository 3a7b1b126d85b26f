/*
 * A MediatR request that carries optional search, filter, sort and paging criteria for listing
 * group provider plan participations, and whose response is a PaginatedList of list item DTOs.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.GroupProviderPlanParticipations.Queries.GetGroupProviderPlanParticipations;

/// <summary>
/// Every parameter has a default, so callers set only the criteria they need: the rest stay null,
/// and paging defaults to page 1 with 10 items.
/// </summary>
public record GetGroupProviderPlanParticipationsQuery(
    Guid? EntityProviderId = null,
    Guid? PlanId = null,
    bool? IsActive = null,
    string? Search = null,
    string? SearchField = null,
    string? SearchFields = null,
    string? SortBy = null,
    string? SortOrder = null,
    string? FilterProvider = null,
    string? FilterPlan = null,
    ParticipationStatus? FilterParticipationStatus = null,
    DateTime? FilterEffectiveFromFrom = null,
    DateTime? FilterEffectiveFromTo = null,
    DateTime? FilterEffectiveToFrom = null,
    DateTime? FilterEffectiveToTo = null,
    ParticipationSource? FilterSource = null,
    string? FilterCreatedBy = null,
    DateTime? FilterCreatedFrom = null,
    DateTime? FilterCreatedTo = null,
    int PageNumber = 1,
    int PageSize = 10
) : IRequest<PaginatedList<GroupProviderPlanParticipationListItemDto>>;
