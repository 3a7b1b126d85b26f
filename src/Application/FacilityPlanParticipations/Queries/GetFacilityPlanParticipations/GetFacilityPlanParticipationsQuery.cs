/*
 * Defines a MediatR request, answered with a paginated list of participation list-item DTOs, that
 * carries optional search, sort, filter and paging values for facility and plan participations.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using System;

namespace MeldaLix.Application.FacilityPlanParticipations.Queries.GetFacilityPlanParticipations;

/// <summary>
/// Every parameter has a default: the search, sort and filter values default to null, and paging
/// defaults to page 1 with a page size of 10.
/// </summary>
public record GetFacilityPlanParticipationsQuery(
    Guid? FacilityId = null,
    Guid? PlanId = null,
    bool? IsActive = null,
    string? Search = null,
    string? SearchField = null,
    string? SortBy = null,
    string? SortOrder = null,
    string? FilterFacility = null,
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
) : MediatR.IRequest<PaginatedList<FacilityPlanParticipationListItemDto>>;
