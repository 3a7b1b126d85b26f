using Ardalis.Result;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.DryRunArAnalysis;

/// <summary>
/// Works out a session's expected reimbursement and underpayment as the value stage would, from the
/// session's intake file less its excluded claims, and saves nothing.
/// </summary>
public record DryRunArAnalysisQuery(Guid SessionId) : IRequest<Result<DryRunArAnalysisResult>>;
