/*
 * Builds one page of payer list rows from the database. Handle narrows an untracked payer query in
 * a fixed order: organization and status first, then an optional free-text search, then the
 * per-column filters from ApplyFilters, then the ordering from ApplySort. Paging happens only
 * after all of these. Organization is included so each row can carry the organization's name.
 * Creator names are then resolved for the rows on the page, and each row is mapped into a
 * PayerListItemDto.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Payers.Queries.GetPayers;

public class GetPayersQueryHandler : IRequestHandler<GetPayersQuery, PaginatedList<PayerListItemDto>>
{
    private readonly IApplicationDbContext _context;

    public GetPayersQueryHandler(
        IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<PaginatedList<PayerListItemDto>> Handle(
        GetPayersQuery request,
        CancellationToken cancellationToken)
    {
        // The normalized page and size drive the paging and are also returned in the result, so
        // the caller sees the values actually applied rather than the raw request values.
        var (page, size) = Common.Constants.PaginationDefaults.Normalize(request.PageNumber, request.PageSize);
        var query = _context.Payers
            .AsNoTracking()
            .Include(p => p.Organization)
            .AsQueryable();

        if (request.OrganizationId != null)
            query = query.Where(p => p.OrganizationId == request.OrganizationId.Value);

        if (request.Status.HasValue)
            query = query.Where(p => p.Status == request.Status.Value);

        if (!string.IsNullOrWhiteSpace(request.Search))
        {
            var s = request.Search.Trim();
            // SearchField picks a single column to search. A null or unrecognized value falls
            // through to the default branch, which searches several columns joined with OR.
            switch (request.SearchField?.Trim())
            {
                case "payerName": query = query.Where(p => p.PayerName.Contains(s)); break;
                case "payerAliases": query = query.Where(p => p.Aliases != null && p.Aliases.Contains(s)); break;
                case "payerEntityType":
                    {
                        var matching = Common.Helpers.GridSearchHelper.MatchEnum<PayerEntityType>(s);
                        // If the text matches no enum member, Where(_ => false) returns an empty
                        // result rather than leaving the search unfiltered.
                        query = matching.Count > 0 ? query.Where(p => matching.Contains(p.EntityType)) : query.Where(_ => false);
                        break;
                    }
                case "status":
                    {
                        var matching = Common.Helpers.GridSearchHelper.MatchEnum<PayerStatus>(s);
                        query = matching.Count > 0 ? query.Where(p => matching.Contains(p.Status)) : query.Where(_ => false);
                        break;
                    }
                case "createdBy":
                    {
                        var userIds = Common.Helpers.GridSearchHelper.CreatedByUserIds(_context, s);
                        // CreatedBy holds user id strings, so it is compared with the ids the
                        // helper returns for the text, not with the text itself.
                        query = query.Where(p => p.CreatedBy != null && userIds.Contains(p.CreatedBy));
                        break;
                    }
                default:
                    {
                        // An empty field list turns on all four flags. Aliases is not one of them,
                        // so only an explicit payerAliases SearchField searches aliases. For
                        // example, a list naming only "status" limits the search to status
                        // matches.
                        var fields = Common.Helpers.GridSearchHelper.ParseSearchFields(request.SearchFields);
                        var fPayerName = fields.Count == 0 || fields.Contains("payerName");
                        var fEntityType = fields.Count == 0 || fields.Contains("payerEntityType");
                        var fStatus = fields.Count == 0 || fields.Contains("status");
                        var fCreatedBy = fields.Count == 0 || fields.Contains("createdBy");

                        var entityTypeMatches = fEntityType ? Common.Helpers.GridSearchHelper.MatchEnum<PayerEntityType>(s) : new List<PayerEntityType>();
                        var statusMatches = fStatus ? Common.Helpers.GridSearchHelper.MatchEnum<PayerStatus>(s) : new List<PayerStatus>();
                        // The enum matches and creator ids are computed before the Where, and the
                        // lambda captures only the lists. A column whose flag is off gets an empty
                        // list and contributes nothing to the OR.
                        var createdByIds = fCreatedBy ? Common.Helpers.GridSearchHelper.CreatedByUserIds(_context, s).ToList() : new List<string>();
                        query = query.Where(p =>
                            (fPayerName && p.PayerName.Contains(s)) ||
                            (fEntityType && entityTypeMatches.Contains(p.EntityType)) ||
                            (fStatus && statusMatches.Contains(p.Status)) ||
                            (fCreatedBy && p.CreatedBy != null && createdByIds.Contains(p.CreatedBy)));
                        break;
                    }
            }
        }

        // The filters are applied after the search, so a row must pass both the search and every
        // set filter.
        query = ApplyFilters(query, request);
        query = ApplySort(query, request.SortBy?.Trim(), request.SortOrder?.Trim());

        // Creator names are resolved only after paging, so just the CreatedBy values of this page
        // are looked up.
        var paginatedPayers = await PaginatedList<Payer>.CreateAsync(query, page, size, cancellationToken);
        var resolveName = await Common.Helpers.CreatedByNameResolver.BuildAsync(
            _context, paginatedPayers.Items.Select(p => p.CreatedBy), cancellationToken);

        return new PaginatedList<PayerListItemDto>(
            paginatedPayers.Items.Select(p => new PayerListItemDto(
                p.Id, p.PayerName, p.Aliases, p.EntityType, p.InsuranceSubCategory, p.Status,
                p.OrganizationId, p.Organization?.Name)
            {
                CreatedAt = p.CreatedAt,
                UpdatedAt = p.UpdatedAt,
                CreatedByName = resolveName(p.CreatedBy)
            }).ToList(),
            paginatedPayers.TotalCount,
            page,
            size);
    }

    /// <summary>
    /// Each set filter adds its own Where, so filters combine with AND. Text filters are trimmed
    /// and matched as substrings, while enum filters need an exact match.
    /// </summary>
    private IQueryable<Payer> ApplyFilters(IQueryable<Payer> query, GetPayersQuery request)
    {
        if (!string.IsNullOrWhiteSpace(request.FilterPayerName))
        {
            var v = request.FilterPayerName.Trim();
            query = query.Where(p => p.PayerName.Contains(v));
        }

        if (!string.IsNullOrWhiteSpace(request.FilterPayerAliases))
        {
            var v = request.FilterPayerAliases.Trim();
            query = query.Where(p => p.Aliases != null && p.Aliases.Contains(v));
        }

        if (request.FilterPayerEntityType.HasValue)
            query = query.Where(p => p.EntityType == request.FilterPayerEntityType.Value);

        if (request.FilterInsuranceSubCategory.HasValue)
            query = query.Where(p => p.InsuranceSubCategory != null &&
                                     p.InsuranceSubCategory == request.FilterInsuranceSubCategory.Value);

        if (!string.IsNullOrWhiteSpace(request.FilterCreatedBy))
        {
            var v = request.FilterCreatedBy.Trim();
            // userIds is left as an unexecuted query, so it is composed into the payer query as a
            // subquery. A payer matches when its creator's user name or email contains the text.
            var userIds = _context.Users
                .Where(u => (u.UserName != null && u.UserName.Contains(v)) || u.Email.Contains(v))
                .Select(u => u.Id.ToString());
            query = query.Where(p => p.CreatedBy != null && userIds.Contains(p.CreatedBy));
        }

        if (request.FilterCreatedFrom.HasValue)
        {
            // The lower bound is midnight at the start of the From day, and it is inclusive.
            var from = request.FilterCreatedFrom.Value.Date;
            query = query.Where(p => p.CreatedAt >= from);
        }
        if (request.FilterCreatedTo.HasValue)
        {
            // The upper bound is the start of the next day, and it is exclusive. For example, a To
            // value of 10 March 15:30 becomes less than 11 March 00:00, which covers all of 10
            // March.
            var toExclusive = request.FilterCreatedTo.Value.Date.AddDays(1);
            query = query.Where(p => p.CreatedAt < toExclusive);
        }

        return query;
    }

    private IQueryable<Payer> ApplySort(IQueryable<Payer> query, string? sortBy, string? sortOrder)
    {
        // Any sort order other than "desc", compared case-insensitively, sorts ascending,
        // including null or an empty string.
        var desc = string.Equals(sortOrder, "desc", StringComparison.OrdinalIgnoreCase);
        // The sortBy keys are matched case-sensitively. A null or unknown key falls back to
        // ascending payer name, so the paged result always has an ordering.
        return sortBy switch
        {
            "payerName" => desc ? query.OrderByDescending(p => p.PayerName) : query.OrderBy(p => p.PayerName),
            "payerAliases" => desc ? query.OrderByDescending(p => p.Aliases) : query.OrderBy(p => p.Aliases),
            "payerEntityType" => desc ? query.OrderByDescending(p => p.EntityType) : query.OrderBy(p => p.EntityType),
            "status" => desc ? query.OrderByDescending(p => p.Status) : query.OrderBy(p => p.Status),
            "createdAt" => desc ? query.OrderByDescending(p => p.CreatedAt) : query.OrderBy(p => p.CreatedAt),
            // "createdBy" sorts by the creator's display name (not the raw UserId).
            "createdBy" => Common.Helpers.CreatedBySortHelper.OrderByCreatedByName(query, _context, desc),
            _ => query.OrderBy(p => p.PayerName),
        };
    }
}
