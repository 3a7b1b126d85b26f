/*
 * Carries optional ID, status, source, date-range, search, sort and paging values as a MediatR
 * request whose reply is a PaginatedList of EntityPlanParticipationListItemDto.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.EntityPlanParticipations.Queries.GetEntityPlanParticipations;

/// <summary>
/// Every member has a default, so an argument-free query is valid: it asks for page 1 with a size
/// of 10 and leaves every other value null.
/// </summary>
public record GetEntityPlanParticipationsQuery(
    Guid? EntityId                      = null,
    Guid? PlanId                        = null,
    bool? IsActive                      = null,
    string? Search                      = null,
    string? SearchField                 = null,
    string? SortBy                      = null,
    string? SortOrder                   = null,
    string? FilterEntity               = null,
    string? FilterPlan                 = null,
    ParticipationStatus? FilterParticipationStatus = null,
    DateTime? FilterEffectiveFromFrom  = null,
    DateTime? FilterEffectiveFromTo    = null,
    DateTime? FilterEffectiveToFrom    = null,
    DateTime? FilterEffectiveToTo      = null,
    ParticipationSource? FilterSource  = null,
    string? FilterCreatedBy            = null,
    DateTime? FilterCreatedFrom        = null,
    DateTime? FilterCreatedTo          = null,
    int PageNumber                     = 1,
    int PageSize                       = 10
) : IRequest<PaginatedList<EntityPlanParticipationListItemDto>>;
