/*
 * Carries the parameters for a paged list of financial modifiers as a MediatR request, whose
 * handler answers with a PaginatedList of FinancialModifierDto.
 */
using MeldaLix.Application.Common.Models;
using MediatR;

namespace MeldaLix.Application.FinancialModifiers.Queries.GetFinancialModifiers;

/// <summary>
/// Every search, sort and filter value is nullable and defaults to null, and paging defaults to
/// PageNumber 1 with PageSize 10.
/// </summary>
public record GetFinancialModifiersQuery(
    string? ModifierCode = null,
    bool? IsActive = null,
    
    // Search - text search with field selection
    string? Search = null,
    string? SearchField = null,
    string? SearchFields = null,
    
    // Sort
    string? SortBy = null,
    string? SortOrder = null,
    
    // Filter - specific filters
    string? FilterModifierCode = null,
    decimal? FilterFactor = null,
    string? FilterCreatedBy = null,
    DateTime? FilterCreatedFrom = null,
    DateTime? FilterCreatedTo = null,
    
    int PageNumber = 1,
    int PageSize = 10
) : IRequest<PaginatedList<FinancialModifierDto>>;
