/*
 * Defines a MediatR request that carries an uploaded file's stream and name for a session,
 * answered by a Result wrapping five preview counts.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.UploadFacilityParticipationNotFoundFile;

public record FacilityParticipationUploadPreviewDto(
    int TotalCombos,
    int InNetworkCount,
    int OutOfNetworkCount,
    int UnfilledCount,
    int ExcludedClaimCount
);

/// <summary>
/// The record holds the stream but never disposes it.
/// </summary>
public record UploadFacilityParticipationNotFoundFileCommand(
    Guid SessionId,
    Stream FileStream,
    string FileName
) : IRequest<Result<FacilityParticipationUploadPreviewDto>>;
