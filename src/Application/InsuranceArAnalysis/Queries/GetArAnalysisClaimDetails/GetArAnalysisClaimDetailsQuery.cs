using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisClaimDetails;

/// <summary>
/// Query to get all claims for an AR analysis session with pagination.
/// </summary>
/// <param name="SessionId">The session identifier.</param>
/// <param name="PageNumber">Page number (starting at 1).</param>
/// <param name="PageSize">Number of items per page.</param>
public record GetArAnalysisClaimDetailsQuery(Guid SessionId, int PageNumber = 1, int PageSize = 50)
    : IRequest<Result<ArAnalysisClaimDetailsResponse>>;
