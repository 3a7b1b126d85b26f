/*
 * MediatR request tying an uploaded file stream and its name to a session, answered by a Result
 * that carries no value.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.UploadClaimIntegrityConflictsFile;

public record UploadClaimIntegrityConflictsFileCommand(
    Guid SessionId,
    Stream FileStream,
    string FileName) : IRequest<Result>;
