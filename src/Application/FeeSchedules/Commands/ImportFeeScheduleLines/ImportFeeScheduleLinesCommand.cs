/*
 * Request to import lines into one fee schedule from a file stream and its file name, answered
 * with a FeeScheduleLineImportResult.
 */
using MeldaLix.Application.Common.Interfaces;
using MediatR;

namespace MeldaLix.Application.FeeSchedules.Commands.ImportFeeScheduleLines;

public record ImportFeeScheduleLinesCommand(
    Guid FeeScheduleId,
    Stream FileStream,
    string FileName) : IRequest<FeeScheduleLineImportResult>;
