/*
 * Asks for the intake file stored for one session, returned as an ArAnalysisFileResponse inside a
 * Result.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MediatR;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.DownloadIntakeFile;

public record DownloadIntakeFileQuery(Guid SessionId) : IRequest<Result<ArAnalysisFileResponse>>;
