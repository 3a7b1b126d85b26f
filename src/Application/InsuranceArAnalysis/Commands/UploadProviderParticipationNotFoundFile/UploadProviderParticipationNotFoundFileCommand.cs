/*
 * MediatR request sending one provider participation file for a session; its Result carries
 * preview counts.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.UploadProviderParticipationNotFoundFile;

public record UploadProviderParticipationNotFoundFileCommand(
    Guid SessionId,
    Stream FileStream,
    string FileName)
    : IRequest<Result<ProviderParticipationUploadPreviewDto>>;
