/*
 * Runs a dry AR analysis for a session through the dry-run service and wraps the service's outcome
 * in a Result.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MediatR;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.DryRunArAnalysis;

public class DryRunArAnalysisQueryHandler : IRequestHandler<DryRunArAnalysisQuery, Result<DryRunArAnalysisResult>>
{
    private readonly IArDryRunService _dryRunService;

    public DryRunArAnalysisQueryHandler(IArDryRunService dryRunService)
    {
        _dryRunService = dryRunService;
    }

    public async Task<Result<DryRunArAnalysisResult>> Handle(DryRunArAnalysisQuery request, CancellationToken cancellationToken)
    {
        var result = await _dryRunService.RunDryAnalysisAsync(request.SessionId, cancellationToken);
        // A null from the service maps to NotFound. Any non-null result is returned as Success,
        // whatever it contains.
        if (result == null)
        {
            return Result.NotFound();
        }

        return Result.Success(result);
    }
}
