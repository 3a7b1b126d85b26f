/*
 * MediatR request sending several PM files for one session; returns Result.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.UploadPmSourceReports;

public record UploadPmSourceReportsCommand(
    Guid SessionId,
    IReadOnlyList<PmFileInput> Files) : IRequest<Result>;
