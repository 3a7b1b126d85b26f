/*
 * Defines a MediatR request for listing insurance AR analysis sessions with optional filter,
 * search, sort and paging values, whose handler answers with an Ardalis Result wrapping a
 * paginated list of the row records declared below.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;
using Ardalis.Result;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisSessions;

/// <summary>
/// Only the first five values must be passed, even if as null; the rest are optional, and paging
/// defaults to page 1 with 10 items.
/// </summary>
public record GetArAnalysisSessionsQuery(
    Guid? OrganisationId,
    ArAnalysisSessionStatus? Status,
    string? Search,
    DateTimeOffset? From,
    DateTimeOffset? To,
    string? SearchField = null,
    string? SearchFields = null,
    string? SortBy = null,
    string? SortOrder = null,
    string? FilterPracticeName = null,
    string? FilterProcessedBy = null,
    DateTimeOffset? FilterProcessedFrom = null,
    DateTimeOffset? FilterProcessedTo = null,
    int PageNumber = 1,
    int PageSize = 10) : IRequest<Result<PaginatedList<ArAnalysisSessionListItemDto>>>;

/// <summary>
/// One row of the returned page: SessionStatus is the enum, while SourceType is plain text.
/// </summary>
public record ArAnalysisSessionListItemDto(
    Guid Id,
    string SessionName,
    string PracticeName,
    string UploadedBy,
    DateTimeOffset UploadedAt,
    string SourceType,
    ArAnalysisSessionStatus SessionStatus);
