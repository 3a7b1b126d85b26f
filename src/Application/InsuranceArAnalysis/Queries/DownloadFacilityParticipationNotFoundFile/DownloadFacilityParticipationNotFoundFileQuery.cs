/*
 * Asks for one session's file of facility participations not found, returned as an
 * ArAnalysisFileResponse inside a Result.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MediatR;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.DownloadFacilityParticipationNotFoundFile;

public record DownloadFacilityParticipationNotFoundFileQuery(Guid SessionId) : IRequest<Result<ArAnalysisFileResponse>>;
