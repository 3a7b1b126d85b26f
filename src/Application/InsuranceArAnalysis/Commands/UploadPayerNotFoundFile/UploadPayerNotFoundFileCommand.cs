/*
 * Defines a MediatR request carrying a session's uploaded file, answered by a Result with no
 * payload.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.UploadPayerNotFoundFile;

public record UploadPayerNotFoundFileCommand(
    Guid SessionId,
    Stream FileStream,
    string FileName
) : IRequest<Result>;
