/*
 * Asks for one session's file of provider participations not found, returned as an
 * ArAnalysisFileResponse inside a Result.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MediatR;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.DownloadProviderParticipationNotFoundFile;

public record DownloadProviderParticipationNotFoundFileQuery(Guid SessionId) : IRequest<Result<ArAnalysisFileResponse>>;
