/*
 * Asks for one session's file of plans not found, returned as an ArAnalysisFileResponse inside a
 * Result.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MediatR;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.DownloadPlanNotFoundFile;

public record DownloadPlanNotFoundFileQuery(Guid SessionId) : IRequest<Result<ArAnalysisFileResponse>>;
