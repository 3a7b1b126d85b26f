/*
 * Carries the optional filter, search, sort and paging inputs of a request whose result is one
 * page of modifier DTOs.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.Modifiers.Queries.GetModifiers;

/// <summary>
/// Every member has a default, so an empty query asks for page 1 of 10 items with every filter left
/// null.
/// </summary>
public record GetModifiersQuery(
    string? ModifierCode = null,
    ModifierType? ModifierType = null,
    bool? IsActive = null,
    string? Search = null,
    string? SearchField = null,
    string? SearchFields = null,
    string? SortBy = null,
    string? SortOrder = null,
    string? FilterModifierCode = null,
    string? FilterDescription = null,
    ModifierType? FilterModifierType = null,
    string? FilterCreatedBy = null,
    DateTime? FilterCreatedFrom = null,
    DateTime? FilterCreatedTo = null,
    int PageNumber = 1,
    int PageSize = 10
) : IRequest<PaginatedList<ModifierDto>>;
