/*
 * Returns one page of a session's AR analysis claim details, each with its service lines nested,
 * plus paging totals. The session is checked first so that a missing session gives NotFound rather
 * than an empty page. Claims are sorted by source row, counted, and then one page is read as DTOs
 * in a single query.
 */
using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisClaimDetails;

public class GetArAnalysisClaimDetailsQueryHandler
    : IRequestHandler<GetArAnalysisClaimDetailsQuery, Result<ArAnalysisClaimDetailsResponse>>
{
    private readonly IApplicationDbContext _context;

    public GetArAnalysisClaimDetailsQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Result<ArAnalysisClaimDetailsResponse>> Handle(
        GetArAnalysisClaimDetailsQuery request,
        CancellationToken cancellationToken)
    {
        // Validate session exists
        bool sessionExists = await _context.ARAnalysisSessions
            .AnyAsync(s => s.Id == request.SessionId, cancellationToken);

        // A session that exists but has no claims does not stop here; it goes on to a Success with
        // an empty list and zero pages.
        if (!sessionExists)
            return Result.NotFound();

        // Base query filtered by session
        var query = _context.ArAnalysisClaimDetails
            .AsNoTracking()
            .Where(d => d.ArAnalysisSessionId == request.SessionId);

        // Sorting by source row gives Skip and Take a fixed order, so rows do not repeat or drop
        // out between pages.
        var orderedQuery = query.OrderBy(d => d.SourceRowIndex);

        // Total count
        int totalCount = await orderedQuery.CountAsync(cancellationToken);

        // Rounds up so a part page still counts: 45 claims at 20 per page gives 2.25, which
        // becomes 3 pages. Page 2 then skips 20 rows and takes the next 20.
        int totalPages = (int)Math.Ceiling(
            (double)totalCount / request.PageSize);

        // Pagination + Projection
        var claimDetails = await orderedQuery
            .Skip((request.PageNumber - 1) * request.PageSize)
            .Take(request.PageSize)
            .Include(d => d.LineDetails)
            .Select(d => new ArAnalysisClaimDetailDto(
    d.Id,
    d.ClientClaimId,
    d.DateOfService,
    d.PayerName,
    d.PlanName,
    d.RenderingProviderName,
    d.ServiceLineCount,
    d.TotalBilledAmount,
    d.TotalInsurancePayment,
    d.TotalAllowedAmount,
    d.PayerEntityType,
    d.PlanCategory,
    d.CommercialSubCategory,
    d.ServiceType,
    d.IsMerApplicable,
    d.ClaimMerFs,
    d.ClaimMerAllowed,
    d.ClaimMerOonAdjusted,
    d.ClaimUnderpayment,
    d.IsUnderbilled,
    d.UnderbilledAmount,
    d.NoPayDenialCategory,
    d.PriorityTier,
    d.ContingencyFeePct,
    d.ContingencyFeeAmount,
    d.LineDetails.Select(l => new ArAnalysisClaimLineDetailDto(
        l.CptHcpcs,
        l.Modifiers,
        l.Units,
        l.BilledAmount,
        l.PaidAmount,
        l.AllowedAmount,
        l.AdjustmentAmount,
        l.CptMerFs,
        l.CptMerAllowed,
        l.CptMerOonAdjusted,
        l.CptUnderpaymentFs,
        l.CptUnderpaymentAllowed,
        l.CptUnderpaymentOon,
        l.NoPayDenialCategory
    )).ToList()
))
            .ToListAsync(cancellationToken);

        // The requested page number is echoed back unchanged, so a page past the end returns an
        // empty list with the true totals.
        var response = new ArAnalysisClaimDetailsResponse(
            claimDetails,
            totalCount,
            request.PageNumber,
            totalPages);

        return Result.Success(response);
    }
}
