/*
 * Asks for one session's claim integrity conflicts file, returned as an ArAnalysisFileResponse
 * inside a Result.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MediatR;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.DownloadClaimIntegrityConflictsFile;

public record DownloadClaimIntegrityConflictsFileQuery(Guid SessionId) : IRequest<Result<ArAnalysisFileResponse>>;
