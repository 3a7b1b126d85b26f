/*
 * MediatR request tying an uploaded file, its name and a CustomFeeScheduleScope to a session.
 */
using Ardalis.Result;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.UploadCustomFeeSchedule;

public record UploadCustomFeeScheduleCommand(
    Guid SessionId,
    Stream FileStream,
    string FileName,
    CustomFeeScheduleScope Scope) : IRequest<Result<UploadCustomFeeScheduleResult>>;

/// <summary>
/// Success payload; Scope comes back as a string rather than the enum.
/// </summary>
public record UploadCustomFeeScheduleResult(int LineCount, string Scope);
