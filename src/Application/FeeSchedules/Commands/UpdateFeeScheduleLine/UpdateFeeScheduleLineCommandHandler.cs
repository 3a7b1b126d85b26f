/*
 * Loads one fee schedule line by its key, overwrites its fields from the command, trims optional
 * text or clears it to null, and saves.
 */
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Common.Interfaces;
using FluentValidation;
using MediatR;

namespace MeldaLix.Application.FeeSchedules.Commands.UpdateFeeScheduleLine;

public class UpdateFeeScheduleLineCommandHandler : IRequestHandler<UpdateFeeScheduleLineCommand>
{
    private readonly IApplicationDbContext _context;

    public UpdateFeeScheduleLineCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task Handle(UpdateFeeScheduleLineCommand request, CancellationToken cancellationToken)
    {
        var entity = await _context.FeeScheduleLines
            .FindAsync(new object[] { request.Id }, cancellationToken);

        // A missing key stops the request with NotFoundException before any field changes.
        if (entity == null)
            throw new NotFoundException("FeeScheduleLine", request.Id);

        // Blank input clears the stored value, so "  " becomes null and " 12345 " becomes "12345".
        entity.Zip = string.IsNullOrWhiteSpace(request.Zip)
            ? null
            : request.Zip.Trim();

        entity.CptHcpcs = request.CptHcpcs.Trim();
        entity.Modifier = string.IsNullOrWhiteSpace(request.Modifier) ? null : request.Modifier.Trim();
        entity.FeeAmount = request.FeeAmount;
        entity.Rv = request.Rv;
        entity.PctcIndicator = request.PctcIndicator;

        // Each percentile fee is replaced as given, not merged.
        entity.Fee50th = request.Fee50th;
        entity.Fee60th = request.Fee60th;
        entity.Fee70th = request.Fee70th;
        entity.Fee75th = request.Fee75th;
        entity.Fee80th = request.Fee80th;
        entity.Fee85th = request.Fee85th;
        entity.Fee90th = request.Fee90th;
        entity.Fee95th = request.Fee95th;

        // Writes the assignments above to the store; without this call they stay in memory.
        await _context.SaveChangesAsync(cancellationToken);
    }
}
