/*
 * Returns one page of zip-to-geography mapping rows as DTOs, narrowed by optional request criteria
 * and sorted. Handle normalizes the paging values, starts an untracked query, and adds exact-match
 * filters, then an optional free-text search, then the column filters from ApplyFilters, then the
 * ordering from ApplySort. Each step wraps the previous query in another Where, so all criteria
 * combine with AND. The database query runs only when PaginatedList.CreateAsync executes the
 * projected query.
 */
using MeldaLix.Application.Common.Constants;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.Common.Helpers;
using MeldaLix.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.GeographyResolution.Queries.GetZipGeoMappings;

public class GetZipGeoMappingsQueryHandler : IRequestHandler<GetZipGeoMappingsQuery, PaginatedList<ZipGeoMappingDto>>
{
    private readonly IApplicationDbContext _context;

    public GetZipGeoMappingsQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<PaginatedList<ZipGeoMappingDto>> Handle(GetZipGeoMappingsQuery request, CancellationToken cancellationToken)
    {
        var (pageNumber, pageSize) = PaginationDefaults.Normalize(request.PageNumber, request.PageSize);

        // The rows are only read and projected, so the context does not need to track them.
        var query = _context.ZipGeoMappings.AsNoTracking();

        // Each exact-match filter applies only when its value is present. A null value, or an
        // empty or whitespace-only string, leaves that column unfiltered.
        if (request.FsCategory.HasValue)
            query = query.Where(z => z.FsCategory == request.FsCategory);
        if (!string.IsNullOrWhiteSpace(request.State))
            query = query.Where(z => z.State == request.State);
        if (!string.IsNullOrWhiteSpace(request.Zip))
            query = query.Where(z => z.Zip == request.Zip);
        if (request.Year.HasValue)
            query = query.Where(z => z.Year == request.Year);
        if (request.Active.HasValue)
            query = query.Where(z => z.Active == request.Active);

        if (!string.IsNullOrWhiteSpace(request.Search))
        {
            var s = request.Search.Trim();
            // The switch compares case-sensitively, so a null or unrecognised field (for example
            // "MappingName" with a capital M) falls through to the multi-field default branch.
            var searchField = request.SearchField?.Trim();
            switch (searchField)
            {
                case "mappingName":
                    query = query.Where(z => z.MappingName.Contains(s));
                    break;
                case "fsCategory":
                    // Enum names are matched in memory before the query runs, and the resulting
                    // list becomes a Contains check in the query.
                    var matching = GridSearchHelper.MatchEnum<Domain.Enums.ZipGeoFsCategory>(s);
                    // When no enum value matches the text, Where(z => false) returns an empty
                    // result instead of dropping the filter, so searching "xyz" in this field
                    // gives zero rows.
                    query = matching.Count > 0 ? query.Where(z => matching.Contains(z.FsCategory)) : query.Where(z => false);
                    break;
                case "stateZip":
                    query = query.Where(z => z.State.Contains(s) || z.Zip.Contains(s));
                    break;
                case "geo":
                    query = query.Where(z => (z.GeoCode != null && z.GeoCode.Contains(s)) || (z.GeoName != null && z.GeoName.Contains(s)));
                    break;
                default:
                    // An empty SearchFields list searches all four groups. If it names only "geo",
                    // only GeoCode and GeoName are checked.
                    var fields = GridSearchHelper.ParseSearchFields(request.SearchFields);
                    var includeAll = fields.Count == 0;
                    var fMappingName = includeAll || fields.Contains("mappingName");
                    var fCategory = includeAll || fields.Contains("fsCategory");
                    var fStateZip = includeAll || fields.Contains("stateZip");
                    var fGeo = includeAll || fields.Contains("geo");
                    // When the category is excluded, the empty list and the false fCategory flag
                    // keep that clause from matching anything.
                    var fsCategoryMatches = fCategory ? GridSearchHelper.MatchEnum<Domain.Enums.ZipGeoFsCategory>(s) : new List<Domain.Enums.ZipGeoFsCategory>();
                    // The selected field groups are combined with OR, so a row is kept when any
                    // enabled group contains the search text.
                    query = query.Where(z =>
                        (fMappingName && z.MappingName.Contains(s)) ||
                        (fStateZip && (z.State.Contains(s) || z.Zip.Contains(s))) ||
                        (fGeo && ((z.GeoCode != null && z.GeoCode.Contains(s)) || (z.GeoName != null && z.GeoName.Contains(s)))) ||
                        (fCategory && fsCategoryMatches.Contains(z.FsCategory)));
                    break;
            }
        }

        // The column filters run after the search, so they narrow its result further.
        query = ApplyFilters(query, request);
        query = ApplySort(query, request.SortBy?.Trim(), request.SortOrder?.Trim());

        return await PaginatedList<ZipGeoMappingDto>.CreateAsync(
            query.Select(z => new ZipGeoMappingDto(
                z.Id,
                z.MappingName,
                z.FsCategory,
                z.State,
                z.Zip,
                z.MappingType,
                z.Source,
                z.GeoCode,
                z.GeoName,
                z.Year,
                z.Quarter,
                z.Active)),
            pageNumber,
            pageSize,
            cancellationToken);
    }

    /// <summary>
    /// Each supplied filter is trimmed and matched as a substring, and the filters combine with
    /// AND. Null geo columns never match.
    /// </summary>
    private static IQueryable<ZipGeoMapping> ApplyFilters(IQueryable<ZipGeoMapping> query, GetZipGeoMappingsQuery request)
    {
        if (!string.IsNullOrWhiteSpace(request.FilterMappingName))
        {
            var v = request.FilterMappingName.Trim();
            query = query.Where(z => z.MappingName.Contains(v));
        }

        if (!string.IsNullOrWhiteSpace(request.FilterStateZip))
        {
            var v = request.FilterStateZip.Trim();
            query = query.Where(z => z.State.Contains(v) || z.Zip.Contains(v));
        }

        if (!string.IsNullOrWhiteSpace(request.FilterGeo))
        {
            var v = request.FilterGeo.Trim();
            query = query.Where(z => (z.GeoCode != null && z.GeoCode.Contains(v)) || (z.GeoName != null && z.GeoName.Contains(v)));
        }

        return query;
    }

    private static IQueryable<ZipGeoMapping> ApplySort(IQueryable<ZipGeoMapping> query, string? sortBy, string? sortOrder)
    {
        // Any sort order other than "desc", compared case-insensitively and including null, sorts
        // ascending.
        var desc = string.Equals(sortOrder, "desc", StringComparison.OrdinalIgnoreCase);
        // A null or unknown sort key falls to the default ordering: category, then state, then
        // zip, with the newest year first.
        return sortBy switch
        {
            "mappingName" => desc ? query.OrderByDescending(z => z.MappingName) : query.OrderBy(z => z.MappingName),
            "fsCategory" => desc ? query.OrderByDescending(z => z.FsCategory) : query.OrderBy(z => z.FsCategory),
            "stateZip" => desc ? query.OrderByDescending(z => z.State).ThenByDescending(z => z.Zip) : query.OrderBy(z => z.State).ThenBy(z => z.Zip),
            "geo" => desc ? query.OrderByDescending(z => z.GeoCode).ThenByDescending(z => z.GeoName) : query.OrderBy(z => z.GeoCode).ThenBy(z => z.GeoName),
            "year" => desc ? query.OrderByDescending(z => z.Year) : query.OrderBy(z => z.Year),
            "active" => desc ? query.OrderByDescending(z => z.Active) : query.OrderBy(z => z.Active),
            _ => query.OrderBy(z => z.FsCategory).ThenBy(z => z.State).ThenBy(z => z.Zip).ThenByDescending(z => z.Year)
        };
    }
}
