/*
 * Imports lines from an uploaded file into a fee schedule, confirming the schedule exists before
 * passing id, stream and file name to the import service, whose result is returned unchanged.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.FeeSchedules.Commands.ImportFeeScheduleLines;

public class ImportFeeScheduleLinesCommandHandler : IRequestHandler<ImportFeeScheduleLinesCommand, FeeScheduleLineImportResult>
{
    private readonly IApplicationDbContext _context;
    private readonly IFeeScheduleImportService _importService;

    public ImportFeeScheduleLinesCommandHandler(IApplicationDbContext context, IFeeScheduleImportService importService)
    {
        _context = context;
        _importService = importService;
    }

    public async Task<FeeScheduleLineImportResult> Handle(ImportFeeScheduleLinesCommand request, CancellationToken cancellationToken)
    {
        // AnyAsync only tests for existence, so no schedule entity is loaded or tracked.
        var scheduleExists = await _context.FeeSchedules.AnyAsync(f => f.Id == request.FeeScheduleId, cancellationToken);
        if (!scheduleExists)
        {
            // A missing schedule comes back as a result of false, 0 and one message rather than an
            // exception, unlike the delete handlers.
            return new FeeScheduleLineImportResult(false, 0, new List<string> { "Fee schedule not found." });
        }

        return await _importService.ImportLinesAsync(request.FeeScheduleId, request.FileStream, request.FileName, cancellationToken);
    }
}
