/*
 * MediatR request passing one uploaded file's stream and name for a session.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.UploadPlanNotFoundFile;

public record UploadPlanNotFoundFileCommand(
    Guid SessionId,
    Stream FileStream,
    string FileName)
    : IRequest<Result>;
