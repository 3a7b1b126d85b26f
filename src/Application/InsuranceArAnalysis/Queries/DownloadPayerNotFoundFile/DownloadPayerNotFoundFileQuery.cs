/*
 * Asks for one session's file of payers not found, returned as an ArAnalysisFileResponse inside a
 * Result.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MediatR;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.DownloadPayerNotFoundFile;

public record DownloadPayerNotFoundFileQuery(Guid SessionId) : IRequest<Result<ArAnalysisFileResponse>>;
