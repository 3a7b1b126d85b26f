/*
 * Builds a filtered, sorted page of ICD codes as IcdCodeDto. Handle normalizes paging, then
 * narrows a no-tracking query in stages: the Code, Version and IsActive filters, a free-text
 * search, the Filter* column filters in ApplyFilters, and finally ApplySort. Every stage only
 * composes the IQueryable, so the database runs the query when PaginatedList.CreateAsync executes
 * the projection. All filters that apply are combined with AND.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using MeldaLix.Application.Common.Constants;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;

namespace MeldaLix.Application.IcdCodes.Queries.GetIcdCodes;

public class GetIcdCodesQueryHandler : IRequestHandler<GetIcdCodesQuery, PaginatedList<IcdCodeDto>>
{
    private readonly IApplicationDbContext _context;

    public GetIcdCodesQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<PaginatedList<IcdCodeDto>> Handle(GetIcdCodesQuery request, CancellationToken cancellationToken)
    {
        // Normalize supplies the page number and size actually used, and the raw request values
        // are not read again.
        var (pageNumber, pageSize) = PaginationDefaults.Normalize(request.PageNumber, request.PageSize);
        var query = _context.IcdCodes.AsNoTracking();

        if (!string.IsNullOrWhiteSpace(request.Code))
        {
            // Code is a substring match on the trimmed value, but Version below is compared
            // exactly and untrimmed. A version with a trailing space therefore matches only stored
            // values that have that space.
            query = query.Where(c => c.Code.Contains(request.Code.Trim()));
        }
        if (!string.IsNullOrWhiteSpace(request.Version))
        {
            query = query.Where(c => c.Version == request.Version);
        }
        if (request.IsActive.HasValue)
        {
            query = query.Where(c => c.IsActive == request.IsActive);
        }
        if (!string.IsNullOrWhiteSpace(request.Search))
        {
            var search = request.Search.Trim();

            // SearchField is compared case-sensitively after trimming. A null, unknown or
            // differently cased value such as "Code" falls to the default branch, which searches
            // all three text fields.
            switch (request.SearchField?.Trim())
            {
                case "code":
                    query = query.Where(c => c.Code.Contains(search));
                    break;
                case "description":
                    query = query.Where(c => c.Description.Contains(search));
                    break;
                case "version":
                    query = query.Where(c => c.Version.Contains(search));
                    break;
                default:
                    query = query.Where(c =>
                        c.Code.Contains(search) ||
                        c.Description.Contains(search) ||
                        c.Version.Contains(search));
                    break;
            }
        }

        // Column filters are stacked on the earlier ones, so a request can constrain Code through
        // both Code and FilterCode, and both conditions must hold.
        query = ApplyFilters(query, request);
        query = ApplySort(query, request.SortBy?.Trim(), request.SortOrder?.Trim());

        // Projection comes after sorting, so ordering uses entity columns and only the DTO fields
        // are selected.
        var projected = query.Select(c => new IcdCodeDto(
            c.Id,
            c.Code,
            c.Description,
            c.Version,
            c.EffectiveStartDate,
            c.EffectiveEndDate,
            c.IsBillable,
            c.IsActive));

        return await PaginatedList<IcdCodeDto>.CreateAsync(projected, pageNumber, pageSize, cancellationToken);
    }

    private static IQueryable<Domain.Entities.IcdCode> ApplyFilters(IQueryable<Domain.Entities.IcdCode> query, GetIcdCodesQuery request)
    {
        if (!string.IsNullOrWhiteSpace(request.FilterCode))
        {
            var value = request.FilterCode.Trim();
            query = query.Where(c => c.Code.Contains(value));
        }

        if (!string.IsNullOrWhiteSpace(request.FilterDescription))
        {
            var value = request.FilterDescription.Trim();
            query = query.Where(c => c.Description.Contains(value));
        }

        if (!string.IsNullOrWhiteSpace(request.FilterVersion))
        {
            var value = request.FilterVersion.Trim();
            query = query.Where(c => c.Version.Contains(value));
        }

        if (request.FilterIsBillable.HasValue)
        {
            query = query.Where(c => c.IsBillable == request.FilterIsBillable.Value);
        }

        return query;
    }

    private static IQueryable<Domain.Entities.IcdCode> ApplySort(IQueryable<Domain.Entities.IcdCode> query, string? sortBy, string? sortOrder)
    {
        // Any sortOrder other than "desc" sorts ascending, including null. The "desc" check
        // ignores case, so "DESC" also sorts descending.
        var sortDesc = string.Equals(sortOrder, "desc", StringComparison.OrdinalIgnoreCase);

        // sortBy keys are matched case-sensitively. A null or unknown key falls back to ascending
        // by Code and ignores sortOrder, so every page is read from an ordered query.
        return sortBy switch
        {
            "code" => sortDesc ? query.OrderByDescending(c => c.Code) : query.OrderBy(c => c.Code),
            "description" => sortDesc ? query.OrderByDescending(c => c.Description) : query.OrderBy(c => c.Description),
            "version" => sortDesc ? query.OrderByDescending(c => c.Version) : query.OrderBy(c => c.Version),
            "isBillable" => sortDesc ? query.OrderByDescending(c => c.IsBillable) : query.OrderBy(c => c.IsBillable),
            "isActive" => sortDesc ? query.OrderByDescending(c => c.IsActive) : query.OrderBy(c => c.IsActive),
            _ => query.OrderBy(c => c.Code)
        };
    }
}
