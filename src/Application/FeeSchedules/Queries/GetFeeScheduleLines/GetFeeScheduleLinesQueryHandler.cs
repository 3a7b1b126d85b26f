/*
 * Returns one page of line items for a single fee schedule as DTOs, optionally filtered by a
 * search term. The page number and size are normalized first. The query is then built without
 * change tracking, narrowed by the search, ordered by code and projected. Finally it is handed to
 * PaginatedList.CreateAsync, which runs it for the requested page.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using Microsoft.EntityFrameworkCore;
using MediatR;

namespace MeldaLix.Application.FeeSchedules.Queries.GetFeeScheduleLines;

public class GetFeeScheduleLinesQueryHandler : IRequestHandler<GetFeeScheduleLinesQuery, PaginatedList<FeeScheduleLineDto>>
{
    private readonly IApplicationDbContext _context;

    public GetFeeScheduleLinesQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<PaginatedList<FeeScheduleLineDto>> Handle(GetFeeScheduleLinesQuery request, CancellationToken cancellationToken)
    {
        var (pageNumber, pageSize) = Common.Constants.PaginationDefaults.Normalize(request.PageNumber, request.PageSize);

        var query = _context.FeeScheduleLines
            .AsNoTracking()
            .Where(l => l.FeeScheduleId == request.FeeScheduleId);

        if (!string.IsNullOrWhiteSpace(request.Search))
        {
            // Trimming lets " 99213 " match as "99213". The term is matched as a substring of the
            // code, and of Zip or Modifier only when those optional columns are non-null.
            var term = request.Search.Trim();
            query = query.Where(l => l.CptHcpcs.Contains(term) ||
                (l.Zip != null && l.Zip.Contains(term)) ||
                (l.Modifier != null && l.Modifier.Contains(term)));
        }

        var projected = query
            .OrderBy(l => l.CptHcpcs)
            .Select(l => new FeeScheduleLineDto(
                l.Id,
                l.FeeScheduleId,
                l.Zip,
                l.CptHcpcs,
                l.Modifier,
                l.FeeAmount,
                l.Rv,
                l.PctcIndicator,
                l.Fee50th,
                l.Fee60th,
                l.Fee70th,
                l.Fee75th,
                l.Fee80th,
                l.Fee85th,
                l.Fee90th,
                l.Fee95th));

        return await PaginatedList<FeeScheduleLineDto>.CreateAsync(projected, pageNumber, pageSize, cancellationToken);
    }
}
