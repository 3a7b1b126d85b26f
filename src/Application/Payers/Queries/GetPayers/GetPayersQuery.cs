using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.Payers.Queries.GetPayers;

/// <summary>
/// Query to retrieve paginated payers with filtering
/// </summary>
/// <param name="Status">Filter by payer status</param>
/// <param name="Search">Global search term</param>
/// <param name="SearchField">Search field for single-term search</param>
/// <param name="SearchFields">Comma-separated list of fields to search</param>
/// <param name="SortBy">Sort by field</param>
/// <param name="SortOrder">Sort order (asc or desc)</param>
public record GetPayersQuery(
    PayerStatus? Status = null,
    string? Search = null,

    // ==================== Field-wise Filtering Properties ====================

    string? SearchField = null,
    string? SearchFields = null,
    string? SortBy = null,
    string? SortOrder = null,

    // Individual field filters
    string? FilterPayerName = null,
    string? FilterPayerAliases = null,
    PayerEntityType? FilterPayerEntityType = null,
    PlanCategory? FilterInsuranceSubCategory = null,
    string? FilterCreatedBy = null,
    DateTime? FilterCreatedFrom = null,
    DateTime? FilterCreatedTo = null,
    Guid? OrganizationId = null,

    int PageNumber = 1,
    int PageSize = 10) : IRequest<PaginatedList<PayerListItemDto>>;
