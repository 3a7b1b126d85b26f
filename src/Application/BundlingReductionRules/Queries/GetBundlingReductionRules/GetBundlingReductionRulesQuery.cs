/*
 * A MediatR request carrying filter, search, sort and paging options for listing bundling
 * reduction rules, answered with a paginated list of rule DTOs.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.BundlingReductionRules.Queries.GetBundlingReductionRules;

/// <summary>
/// Every parameter has a default, so callers can name only the criteria they need; unset paging
/// means page 1 of 10 items.
/// </summary>
public record GetBundlingReductionRulesQuery(
    string? PrimaryCptCode = null,
    string? SecondaryCptCode = null,
    BundlingReductionRuleType? RuleType = null,
    bool? IsActive = null,
    string? Search = null,
    string? SearchField = null,
    string? SearchFields = null,
    string? SortBy = null,
    string? SortOrder = null,
    string? FilterCreatedBy = null,
    DateTime? FilterCreatedFrom = null,
    DateTime? FilterCreatedTo = null,
    int PageNumber = 1,
    int PageSize = 10) : IRequest<PaginatedList<BundlingReductionRuleDto>>;
