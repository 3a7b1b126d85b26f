/*
 * Declares a MediatR request for a paged list of procedure grouping rules, with optional filters,
 * search and sort, and the row record its PaginatedList result carries.
 */
using MeldaLix.Application.Common.Models;
using MediatR;

namespace MeldaLix.Application.ProcedureGroupingRules.Queries.GetProcedureGroupingRules;

/// <summary>
/// All filter, search and sort arguments default to null; paging defaults to page 1 with 10 rows.
/// </summary>
public record GetProcedureGroupingRulesQuery(
    string? GroupCode = null,
    string? CptHcpcsCode = null,
    bool? IsActive = null,
    string? Search = null,
    string? SearchField = null,
    string? SortBy = null,
    string? SortOrder = null,
    string? FilterGroupCode = null,
    string? FilterGroupName = null,
    string? FilterCptHcpcsCode = null,
    int PageNumber = 1,
    int PageSize = 10) : IRequest<PaginatedList<ProcedureGroupingRuleDto>>;

/// <summary>
/// Either effective date may be null.
/// </summary>
public record ProcedureGroupingRuleDto(
    Guid Id,
    string GroupCode,
    string GroupName,
    string CptHcpcsCode,
    int SortOrder,
    DateTime? EffectiveStartDate,
    DateTime? EffectiveEndDate,
    bool IsActive);
