/*
 * Requests a paginated list of EntityLocationListItemDto through MediatR. Every criterion is
 * optional, so a bare instance asks for page 1 of 10 with no filters.
 */
using System;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.EntityLocations.Queries.GetEntityLocations;

/// <summary>
/// Unset criteria stay null. PageNumber and PageSize are not range-checked here, so zero or
/// negative values reach the handler unchanged.
/// </summary>
public record GetEntityLocationsQuery(
    Guid? EntityId = null,
    Guid? NotLinkedToEntityId = null,
    bool? IsActive = null,
    string? Search = null,
    string? SearchField = null,
    string? SearchFields = null,
    string? SortBy = null,
    string? SortOrder = null,
    string? FilterLocationName = null,
    LocationType? FilterLocationType = null,
    string? FilterPosCode = null,
    string? FilterPhysicalAddress = null,
    string? FilterCreatedBy = null,
    DateTime? FilterCreatedFrom = null,
    DateTime? FilterCreatedTo = null,
    int PageNumber = 1,
    int PageSize = 10) : IRequest<PaginatedList<EntityLocationListItemDto>>;
