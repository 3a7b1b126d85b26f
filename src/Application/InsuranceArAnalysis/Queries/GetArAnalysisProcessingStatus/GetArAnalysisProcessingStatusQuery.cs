/*
 * Asks for the processing status of one session, wrapped in a Result.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisProcessingStatus;

public record GetArAnalysisProcessingStatusQuery(Guid SessionId) : IRequest<Result<ArAnalysisProcessingStatusDto>>;
