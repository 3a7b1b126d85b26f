/*
 * Answers a paged, filtered and sorted listing of NDC code records. Handle first normalizes the
 * page inputs. It then builds one untracked query over the context's NdcCodes and stacks several
 * kinds of conditions, all ANDed: the direct code-value and active-flag filters, the global
 * search, and then ApplyFilters. ApplySort orders the result, and each row is projected to
 * NdcCodeDto. No query text reaches the database while these steps compose expression trees; the
 * query is handed unexecuted to PaginatedList.CreateAsync together with the normalized page
 * values.
 */
using Microsoft.EntityFrameworkCore;
using MeldaLix.Application.Common.Constants;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;
using MediatR;

namespace MeldaLix.Application.NdcCodes.Queries.GetNdcCodes;

public class GetNdcCodesQueryHandler : IRequestHandler<GetNdcCodesQuery, PaginatedList<NdcCodeDto>>
{
    private readonly IApplicationDbContext _context;

    public GetNdcCodesQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<PaginatedList<NdcCodeDto>> Handle(GetNdcCodesQuery request, CancellationToken cancellationToken)
    {
        // Normalize pagination inputs (default/cap logic)
        var (pageNumber, pageSize) = PaginationDefaults.Normalize(request.PageNumber, request.PageSize);

        // The handler only reads rows to project them, so change tracking is skipped.
        var query = _context.NdcCodes.AsNoTracking();

        // NDC code value filter (string, contains, case-insensitive) - sent alongside pagination when filtering by code value
        if (!string.IsNullOrWhiteSpace(request.NdcCodeValue))
            query = query.Where(c => c.NdcCodeValue.Contains(request.NdcCodeValue.Trim()));

        // IsActive filter (bool, sent alongside pagination when filtering by active/inactive)
        if (request.IsActive.HasValue)
            query = query.Where(c => c.IsActive == request.IsActive);

        // Generic search (global): applies when Search is non-empty (fallback to all four when no specific field)
        if (!string.IsNullOrWhiteSpace(request.Search))
        {
            // The trimmed term is captured once, so every branch filters on the same value; a
            // Search of "  0002 " matches on "0002".
            var searchTerm = request.Search.Trim();
            // Case labels match exactly and case-sensitively, so a null SearchField, an unknown
            // name or a different casing such as "Description" all fall to the default branch.
            switch (request.SearchField?.Trim())
            {
                case "ndcCodeValue":
                    query = query.Where(c => c.NdcCodeValue.Contains(searchTerm));
                    break;
                case "description":
                    query = query.Where(c => c.Description.Contains(searchTerm));
                    break;
                case "packageSize":
                    // PackageSize and UnitOfMeasure can be null, so the check excludes those rows
                    // instead of calling Contains on null when the predicate runs in memory.
                    query = query.Where(c => c.PackageSize != null && c.PackageSize.Contains(searchTerm));
                    break;
                case "unitOfMeasure":
                    query = query.Where(c => c.UnitOfMeasure != null && c.UnitOfMeasure.Contains(searchTerm));
                    break;
                default:
                    // A row matches when any one of the four columns contains the term.
                    query = query.Where(c =>
                        c.NdcCodeValue.Contains(searchTerm) ||
                        c.Description.Contains(searchTerm) ||
                        (c.PackageSize != null && c.PackageSize.Contains(searchTerm)) ||
                        (c.UnitOfMeasure != null && c.UnitOfMeasure.Contains(searchTerm)));
                    break;
            }
        }

        // Advanced filters (each combined and ANDed; sent alongside pagination)
        query = ApplyFilters(query, request);

        // Apply sorting (default: NdcCodeValue)
        query = ApplySort(query, request.SortBy?.Trim(), request.SortOrder?.Trim());

        // The projection sits after sorting, so ordering still uses entity columns while only the
        // DTO's eight values are selected.
        var items = query.Select(c => new NdcCodeDto(
            c.Id,
            c.NdcCodeValue,
            c.Description,
            c.PackageSize,
            c.UnitOfMeasure,
            c.EffectiveStartDate,
            c.EffectiveEndDate,
            c.IsActive));

        // Paging is left to CreateAsync, which is why the query must already carry a complete,
        // deterministic order here.
        return await PaginatedList<NdcCodeDto>.CreateAsync(items, pageNumber, pageSize, cancellationToken);
    }

    /// <summary>
    /// Applies advanced filters (string contains, bool, date range). Multiple conditions combined with AND.
    /// Filters ride alongside pagination parameters in the same request.
    /// </summary>
    private static IQueryable<NdcCode> ApplyFilters(IQueryable<NdcCode> query, GetNdcCodesQuery request)
    {
        // Each advanced filter adds another Where and stacks with the earlier filters. For
        // example, NdcCodeValue "12" plus FilterNdcCodeValue "34" requires a code containing both
        // substrings.
        if (!string.IsNullOrWhiteSpace(request.FilterNdcCodeValue))
        {
            var value = request.FilterNdcCodeValue.Trim();
            query = query.Where(c => c.NdcCodeValue.Contains(value));
        }

        if (!string.IsNullOrWhiteSpace(request.FilterDescription))
        {
            var value = request.FilterDescription.Trim();
            query = query.Where(c => c.Description.Contains(value));
        }

        if (!string.IsNullOrWhiteSpace(request.FilterPackageSize))
        {
            var value = request.FilterPackageSize.Trim();
            query = query.Where(c => c.PackageSize != null && c.PackageSize.Contains(value));
        }

        if (!string.IsNullOrWhiteSpace(request.FilterUnitOfMeasure))
        {
            var value = request.FilterUnitOfMeasure.Trim();
            query = query.Where(c => c.UnitOfMeasure != null && c.UnitOfMeasure.Contains(value));
        }

        if (request.FilterEffectiveStartFrom.HasValue)
        {
            // Taking the Date drops any time part, so the lower bound is midnight of the given
            // day, inclusive.
            var from = request.FilterEffectiveStartFrom.Value.Date;
            query = query.Where(c => c.EffectiveStartDate >= from);
        }
        if (request.FilterEffectiveStartTo.HasValue)
        {
            var to = request.FilterEffectiveStartTo.Value.Date;
            // The upper bound becomes the next midnight and is compared exclusively, so the whole
            // "to" day counts. A To value of day D at 14:00 becomes D+1 at 00:00, and a start at D
            // 23:59 still matches.
            var toExclusive = to.AddDays(1);
            query = query.Where(c => c.EffectiveStartDate < toExclusive);
        }

        if (request.FilterEffectiveEndFrom.HasValue)
        {
            var from = request.FilterEffectiveEndFrom.Value.Date;
            query = query.Where(c => c.EffectiveEndDate >= from);
        }
        if (request.FilterEffectiveEndTo.HasValue)
        {
            // End-date bounds follow the same midnight-to-next-midnight rule as the start-date
            // bounds.
            var to = request.FilterEffectiveEndTo.Value.Date;
            var toExclusive = to.AddDays(1);
            query = query.Where(c => c.EffectiveEndDate < toExclusive);
        }

        return query;
    }

    /// <summary>
    /// Applies sort from request; supports all list columns (ndcCodeValue, description, packageSize, unitOfMeasure, effectiveStartDate, effectiveEndDate, status). No sort = NdcCodeValue ascending.
    /// </summary>
    private static IQueryable<NdcCode> ApplySort(IQueryable<NdcCode> query, string? sortBy, string? sortOrder)
    {
        // Any sortOrder other than "desc" in some casing, including null or "asc", sorts
        // ascending.
        var descending = string.Equals(sortOrder, "desc", StringComparison.OrdinalIgnoreCase);

        // Matching on sortBy is exact and case-sensitive. A null or unknown value falls back to
        // NdcCodeValue ascending and ignores sortOrder, so "foo" with "desc" still sorts
        // ascending. "isActive" and "status" both sort by IsActive, and ascending puts false
        // first.
        var ordered = sortBy switch
        {
            "ndcCodeValue" => descending ? query.OrderByDescending(c => c.NdcCodeValue) : query.OrderBy(c => c.NdcCodeValue),
            "description" => descending ? query.OrderByDescending(c => c.Description) : query.OrderBy(c => c.Description),
            "packageSize" => descending ? query.OrderByDescending(c => c.PackageSize) : query.OrderBy(c => c.PackageSize),
            "unitOfMeasure" => descending ? query.OrderByDescending(c => c.UnitOfMeasure) : query.OrderBy(c => c.UnitOfMeasure),
            "effectiveStartDate" => descending ? query.OrderByDescending(c => c.EffectiveStartDate) : query.OrderBy(c => c.EffectiveStartDate),
            "effectiveEndDate" => descending ? query.OrderByDescending(c => c.EffectiveEndDate) : query.OrderBy(c => c.EffectiveEndDate),
            "isActive" or "status" => descending ? query.OrderByDescending(c => c.IsActive) : query.OrderBy(c => c.IsActive),
            _ => query.OrderBy(c => c.NdcCodeValue)
        };

        // The id breaks ties, so rows with equal sort values keep one order across pages.
        return ordered.ThenBy(c => c.Id);
    }
}
